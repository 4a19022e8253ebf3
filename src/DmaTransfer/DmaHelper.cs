/*
 * Wraps the GT driver's parallel-array DMA calls for single-block transfers at one address,
 * optionally saving the transferred words to a file; a write with a file path also reads the same
 * range back through RegisterBridge into a sibling file.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Utilities;
using RegisterAccess;
using Ins.GtPhy;
namespace DmaTransfer
{
    class DmaHelper
    {
        /// <summary>
        /// Writes data as a single block at address. The driver takes parallel arrays, so handles,
        /// count, address and length are all built for exactly one entry. The result is always 0;
        /// driver failures are not translated into a code here.
        /// </summary>
        public static int DmaWrite(uint handle, ulong address, List<uint> data, string filePath = "")
        {
            uint[] handles = new uint[] { handle };
            uint count = 1;
            ulong[] addresses = new ulong[] { address };
            uint[] lengths = new uint[] { (uint)data.Count };
            List<List<uint>> blocks = new List<List<uint>>();
            blocks.Add(data);

            GT.DMAWrite(handles, count, addresses, lengths, blocks);

            if (filePath != "")
            {
                BitExtensions.SaveToFile(BitExtensions.ToBytes(data.ToArray(), true), filePath, false);
                List<List<uint>> readBack;
                // The readback name puts "RB" before the extension, so "out/tx.bin" becomes
                // "out/txRB.bin".
                string readbackFilePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "RB" + Path.GetExtension(filePath));
                RegisterBridge.ReadDmaBlock(handles, count, addresses, lengths, out readBack, readbackFilePath);
            }
            return 0;
        }

        /// <summary>
        /// Reads length words from address into data, replacing whatever list the caller passed;
        /// like DmaWrite it always returns 0.
        /// </summary>
        public static int DmaRead(int handle, ulong address, ref List<uint> data, int length, string filePath = "")
        {
            uint[] handles = new uint[] { (uint)handle };
            uint count = 1;
            ulong[] addresses = new ulong[] { address };
            uint[] lengths = new uint[] { (uint)length };
            // Prefills length words of 0xFFFFFFFF; a negative length makes Enumerable.Repeat throw
            // before the driver is called.
            data = Enumerable.Repeat<uint>(0xFFFFFFFF, length).ToList();
            List<List<uint>> blocks = new List<List<uint>>();
            blocks.Add(data);

            GT.DMARead(handles, count, addresses, lengths, ref blocks);

            // The driver takes blocks by ref and may replace it, so the result is taken from
            // blocks[0] rather than from the prefilled list.
            data = blocks[0];

            if (filePath != "")
            {
                BitExtensions.SaveToFile(BitExtensions.ToBytes(blocks[0].ToArray(), true), filePath, false);
            }
            return 0;
        }
    }
}
