/*
 * Reads and writes per-lane values of one register for each card handle in a list, calling
 * GT.RegisterRead and GT.RegisterWrite with one handle and one word at a time. btoggle selects the
 * layout: false gives each lane j its own register at register + 4 * j, and true treats the lanes
 * as bit positions of the single register. lanelist[i] holds the lanes of hindexlist[i]. A
 * SITEException passes to the caller, while any other exception is reported through
 * ErrorLog.ReportStackTrace and ends the work early.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ins.GtPhy;
using ErrorHandler.Models;
using Diagnostics;

namespace RegisterBitAccess
{
    using Utilities;

    class RegisterBitOperations
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadBitFields(List<int> hindexlist, List<List<int>> lanelist, int register
            , out List<List<int>> ldata, bool btoggle)
        {
            // ldata is created before the try, so after a caught exception the caller gets the
            // rows read so far, one per handle reached.
            ldata = new List<List<int>>();
            try
            {
                for (int i = 0; i < hindexlist.Count; i++)
                {
                    ldata.Add(new List<int>());
                    int[] handles = new int[1] {hindexlist[i]};
                    int handleCount = handles.Length;
                    int[] offset = new int[] { register };
                    int[] length = new int[1] { 1 };
                    int[][] rxdata = new int[handleCount][];
                    rxdata[0] = new int[length[0]];
                    if (btoggle == false)
                    {
                        foreach (int j in lanelist[i])
                        {
                            // For register 0x100 and lane 3 the read goes to 0x10C, and the whole
                            // word is stored.
                            offset = new int[] { register + j * 4 };
                            GT.RegisterRead(handles, handleCount, offset, length, ref rxdata);
                            ldata[i].Add(rxdata[0][0]);
                        }
                    }
                    else
                    {
                        GT.RegisterRead(handles, handleCount, offset, length, ref rxdata);
                        foreach (int j in lanelist[i])
                        { ldata[i].Add((rxdata[0][0] >> j) & 1); }
                    }
                }
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            { ErrorLog.ReportStackTrace(ex);}
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteBitFields(List<int> hindexlist, List<List<int>> lanelist, int register, int data
            , bool btoggle)
        {
            try
            {
                for (int i = 0; i < hindexlist.Count; i++)
                {
                    int[] handles = new int[1] { hindexlist[i] };
                    int handleCount = handles.Length;
                    int[] offset = new int[] { register };
                    int[] length = new int[1] { 1 };
                    int[][] writedata = new int[handleCount][];
                    int[][] readdata = new int[handleCount][];
                    if (btoggle == false)
                    {

                        foreach (int j in lanelist[i])
                        {
                            // Every lane register receives the full data value, with no read
                            // first.
                            offset = new int[] { register + j * 4 };
                            writedata[0] = new int[] { data };
                            GT.RegisterWrite(handles, handleCount, offset, length, writedata);
                        }
                    }
                    else
                    {
                        // Read-modify-write: the register is read once, each lane bit is set for
                        // data 1 or cleared for data 0, and the word is written back once. From
                        // 0x0 with lanes {0, 2} and data 1 the write is 0x5; any other data value
                        // writes the read word back unchanged.
                        int readdata0 = 0;
                        readdata[0] = new int[1];
                        GT.RegisterRead(handles, handleCount, offset, length, ref readdata);
                        readdata0 = readdata[0][0];
                        foreach (int j in lanelist[i])
                        {
                            if (1 == data)
                            { readdata0 = BitExtensions.SetBits(readdata0, new List<int>() { j }); }
                            else if (data == 0)
                            { readdata0 = BitExtensions.ClearBits(readdata0, new List<int>() { j }); }
                        }
                        writedata[0] = new int[] { readdata0 };
                        GT.RegisterWrite(handles, handleCount, offset, length, writedata);
                    }
                }
            }
            catch (SITEException)
            { throw; }
            catch (System.Exception ex)
            { ErrorLog.ReportStackTrace(ex);}
        }

        /// <summary>
        /// Construct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegisterBitOperations() { }
    }
}
