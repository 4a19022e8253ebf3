using System.IO;
using System.Linq;
using System.Collections.Generic;
using Utilities;
using RegisterAccess;
using Ins.GtPhy;
using GtPhyDriver = Ins.GtPhy.GT;

namespace DmaTransfer
{
    /// <summary>
    /// Thin wrappers that issue one DMA block per call through the driver's batch interface.
    /// </summary>
    class DmaHelper
    {
        /// <summary>
        /// Writes data as a single block at address. The driver takes parallel arrays, so task,
        /// count, address and length are all built for exactly one entry. The result is always 0;
        /// driver failures are not translated into a code here.
        /// </summary>
        public static int DmaWrite(uint taskId, ulong address, List<uint> data, string filePath = "")
        {
            uint[] task = new uint[] { taskId };
            uint count = 1;
            ulong[] target_addr = new ulong[] { address };
            uint[] datas_length = new uint[] { (uint)data.Count };
            List<List<uint>> datas = new List<List<uint>>();
            datas.Add(data);

            GtPhyDriver.DMAWrite(task, count, target_addr, datas_length, datas);

            // An empty path skips both files. Otherwise the host-side buffer is saved first. The
            // block is then read back into a sibling file with "RB" before the extension, for
            // example dir\cal.bin becomes dir\calRB.bin, so the two files can be compared.
            if (filePath != "")
            {
                BitExtensions.SaveToFile(BitExtensions.ToBytes(data.ToArray(), true), filePath, false);
                List<List<uint>> borDatas;
                string ReadbackFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "RB" + Path.GetExtension(filePath));
                RegisterBridge.ReadDmaBlock(task, count, target_addr, datas_length, out borDatas, ReadbackFilePath);
            }
            return 0;
        }

        /// <summary>
        /// Reads length words from address into a new list that replaces data. The result is always
        /// 0.
        /// </summary>
        public static int DmaRead(int taskId, ulong address, ref List<uint> data, int length, string filePath = "")
        {
            uint[] task = new uint[] { (uint)taskId };
            uint count = 1;
            ulong[] target_addr = new ulong[] { address };
            uint[] datas_length = new uint[] { (uint)length };
            // Prefill with 0xFFFFFFFF so any word the driver leaves untouched shows as all ones. A
            // negative length throws here.
            data = Enumerable.Repeat<uint>(0xFFFFFFFF, length).ToList();
            List<List<uint>> datas = new List<List<uint>>();
            datas.Add(data);

            GtPhyDriver.DMARead(task, count, target_addr, datas_length, ref datas);

            // Takes the driver's list, since the driver receives the container by ref and may
            // return a different inner list.
            data = datas[0];

            if (filePath != "")
            {
                BitExtensions.SaveToFile(BitExtensions.ToBytes(datas[0].ToArray(), true), filePath, false);
            }
            return 0;
        }
    }
}
