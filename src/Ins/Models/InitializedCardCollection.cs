using System.Collections.Generic;

namespace Ins.Models
{
    /// <summary>
    /// The cards found at discovery. Every list holds one entry per card, index-aligned with
    /// handleList; CardInitializer.BuildCardCollection fills them.
    /// </summary>
    public class InitializedCardCollection
    {
        public int cardCout;
        public List<uint> handleList = new List<uint>();
        public List<string> slotNameList = new List<string>();
        public List<int> busIDList = new List<int>();
        public List<string> serialNoList = new List<string>();
        public List<bool> calibrationFlagList = new List<bool>();
        public List<bool> isNeedCalibrationForManualList = new List<bool>();
        public List<bool> isCalFileExistingList = new List<bool>();
        public List<long> lngFirmwareVersionList = new List<long>();
        public int maxChannel;
        public string moduleType;
        public string moduleName;
        public List<bool> cardInitialized = new List<bool>();
        public List<int> intHardwareVersionList = new List<int>();

        /// <summary>
        /// The slot name ("1.5") of the card with this handle, or "" for an unknown handle.
        /// </summary>
        public string FindtheSlotNameByHandle(uint handle)
        {
            int index = FindtheBoardIndexIntheTable(handle);
            return index == -1 ? "" : slotNameList[index];
        }

        /// <summary>
        /// The hardware version of the card in this slot, or 0 for an unknown slot.
        /// </summary>
        public int GetHardwareIDBySlotName(string slotName)
        {
            int index = slotNameList.IndexOf(slotName);
            return index == -1 ? 0 : intHardwareVersionList[index];
        }

        /// <summary>
        /// The card's position in the lists, or -1 for an unknown handle.
        /// </summary>
        public int FindtheBoardIndexIntheTable(uint handle)
        {
            return handleList.IndexOf(handle);
        }
    }
}
