using System.Collections.Generic;
using System.Linq;
using Ins.Models;

namespace Ins.ChannelParse.ParameterCheck
{
    internal static class CheckSlot
    {
        /// <summary>
        /// Every slot of the comma-separated list must hold an initialized card; the slots that
        /// hold none are reported together.
        /// </summary>
        internal static void CheckSlotExist(string slotList, InitializedCardCollection cards)
        {
            List<string> missing = (slotList ?? "").Split(',').Select(slot => slot.Trim())
                .Where(slot => slot == "" || !cards.slotNameList.Contains(slot)).ToList();
            if (missing.Count > 0)
            {
                Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.Init", string.Format(Resources.ErrorMessages.NotExist(), "Card in slot " + string.Join(",", missing)));
            }
        }
    }
}
