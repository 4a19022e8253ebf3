using System;
using System.Runtime.CompilerServices;
using Ins.GtPhy;
using ErrorHandler.Models;
using Diagnostics;

namespace DmaAccess
{
    using ChannelMeter;

    //The class is using to support the DPS to read data by DMA
    class DmaReader
    {
        /// <summary>
        /// Function to support DPS board can get data from drv by DMA
        /// </summary>
        /// <param name="address">Start address.</param>
        /// <param name="odata">Read data of every handle.</param>
        /// <param name="length">Data length.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadDma(int address, out int[][] odata,
            int length)
        {
            // odata gets one array per handle, in handle order; on an exception the rest stay
            // null.
            odata = new int[ChannelMeterState.GetHandles().Count][];
            try
            {
                for (int i = 0; i < ChannelMeterState.GetHandles().Count; i++)
                {
                    int[][] data = new int[1][];
                    // The buffer is made fresh for each handle so every odata entry is its own
                    // array of length words.
                    data[0] = new int[length];
                    GT.DMARead(new int[] { ChannelMeterState.GetHandles()[i] }, 1, new long[] { address }, new int[] { length }, ref data);
                    odata[i] = data[0];
                }
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            { ErrorLog.ReportStackTrace(ex); }
        }
    }
}
