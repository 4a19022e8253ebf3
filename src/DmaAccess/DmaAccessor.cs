/*
 * Moves integer blocks between the host and device memory over DMA, with one driver call for each
 * handle and channel pair. A write sends the same data array to every listed channel. A read fills
 * a jagged result array shaped like channels. Both rethrow SITEException, and any other exception
 * is logged and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ins.GtPhy;

using ErrorHandler.Models;
using Diagnostics;

namespace DmaAccess {
    /// <summary>
    /// Sites and channels are paired by index: channels[i] lists the channels for handles[i]. So
    /// channels needs at least handles.Count entries.
    /// </summary>
    internal class DmaAccessor {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteDmaBlocks(List<int> handles, List<List<int>> channels, long baseAddress, int[] data)

        {
            try{
                /*
                * 注释：该点是指具体的DMA通道回放功能。每个通道的接口是SOC_NUM,CH_list,CHnum,addrlist。
                */
                for (int handleIndex = 0; handleIndex < handles.Count; handleIndex++)
                {
                    for (int channelIndex = 0; channelIndex < channels[handleIndex].Count; channelIndex++)
                    {
                        int[] handleList = { handles[handleIndex] };
                        int handleCount = handleList.Length;
                        // Each channel gets a slot of data.Length * 4 apart from the base, so 256
                        // ints on channel 3 land at baseAddress + 3072.
                        long[] addresses = { baseAddress + data.Length * 4 * channels[handleIndex][channelIndex] };
                        int[] lengths = { data.Length };
                        int[][] blocks = { data };
                        GT.DMAWrite(handleList, handleCount, addresses, lengths, blocks);
                    }
                }
            } catch (SITEException){
                throw;
            } catch (Exception ex) {
                // The exception is swallowed here, so the remaining channels are not written and
                // the caller gets no error.
                ErrorLog.ReportStackTrace(ex);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ReadDmaBlocks(List<int> handles, List<List<int>> channels, long baseAddress, List<List<int>> lengths, out int[][][] results)
        {
            // The out parameter is set before the try so the caller gets null if an exception is
            // swallowed before allocation.
            results = null;
            try
            {
                /*
                * 注释：该点是指具体的DMA通道采集功能。每个通道的接口是SOC_NUM,CH_list,CHnum,addrlist,从Device读回的数据
                * 放到一个新的临时数组中，并写回hostdata。
                */
                results = new int[handles.Count][][];
                for (int handleIndex = 0; handleIndex < handles.Count; handleIndex++)
                {
                    // lengths must be shaped like channels: lengths[i][j] is the int count read
                    // from channels[i][j].
                    results[handleIndex] = new int[channels[handleIndex].Count][];
                    for (int channelIndex = 0; channelIndex < channels[handleIndex].Count; channelIndex++)
                    {
                        int[] handleList = { handles[handleIndex] };
                        int handleCount = handleList.Length;
                        // The read stride is fixed at 1 << 23 per channel whatever the length, so
                        // channel 2 reads from baseAddress + 16777216.
                        long[] addresses = { baseAddress + ((1 << 23) * channels[handleIndex][channelIndex]) };
                        int[] blockLengths = { lengths[handleIndex][channelIndex] };
                        // The buffer is prefilled with -1, so entries the driver does not
                        // overwrite stay -1.
                        int[][] buffer = { Enumerable.Repeat(-1, lengths[handleIndex][channelIndex]).ToArray() };
                        GT.DMARead(handleList, handleCount, addresses, blockLengths, ref buffer);
                        results[handleIndex][channelIndex] = buffer[0];
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // After a swallowed exception, results keeps the rows already read, and later rows
                // or entries stay null.
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
