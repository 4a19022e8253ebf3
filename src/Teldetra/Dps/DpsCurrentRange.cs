using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ins.Models;
using Teldetra.Dps;
using Ins.ChannelParse;
using Ins.Resources;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using ChannelMeter;
using HardwareVersionGrouping;
using ChannelCalibration;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that control the current range of DPS channels.
    /// </summary>
    public class DpsCurrentRange
    {
        /// <summary>
        /// According to current to select the proper current range.
        /// </summary>
        /// <param name="current"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void _Auto(double current)
        {
            // The signed value is kept only for the error message, so that it reports what the
            // caller passed in.
            var requestedCurrent = current;
            // Only the magnitude matters, so -0.3 A and 0.3 A both select the 500mA range.
            current = Math.Abs(current);

            // Bounds are lower-exclusive and upper-inclusive, so a value that sits exactly on a
            // boundary picks the smaller range. For example, 0.5 A selects 500mA, and 0.5000001 A
            // selects 1200mA.
            if (current > 5e-1 && current <= 1)
            {
                Range1200mA();
            }
            else if (current > 2.5e-2 && current <= 5e-1)
            {
                Range500mA();
            }
            else if (current > 2.5e-3 && current <= 2.5e-2)
            {
                Range25mA();
            }
            else if (current > 2.5e-4 && current <= 2.5e-3)
            {
                Range2500uA();
            }
            else if (current > 2.5e-5 && current <= 2.5e-4)
            {
                Range250uA();
            }
            else if (current > 5e-6 && current <= 2.5e-5)
            {
                Range25uA();
            }
            else if (current <= 5e-6)
            {
                Range5uA();
            }
            else
            {
                // Reached when the magnitude is above 1 A, or when the input is NaN.
                ErrorLog.RaiseTwoStrings("Dps8.SetCurrentRange", string.Format(ErrorMessages.OutOfRange(), requestedCurrent, "", "CurrentRange", -1d, "A", 1d, "A"));
            }
        }

        /// <summary>
        /// Set the current range of the DPS channels to 5uA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range5uA()
        {
            ApplyCurrentRange(CalibrationChannel.I_5uA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 25uA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range25uA()
        {
            ApplyCurrentRange(CalibrationChannel.I_25uA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 250uA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range250uA()
        {
            ApplyCurrentRange(CalibrationChannel.I_250uA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 2500uA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range2500uA()
        {
            ApplyCurrentRange(CalibrationChannel.I_2500uA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 25mA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range25mA()
        {
            ApplyCurrentRange(CalibrationChannel.I_25mA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 500mA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range500mA()
        {
            ApplyCurrentRange(CalibrationChannel.I_500mA);
        }

        /// <summary>
        /// Set the current range of the DPS channels to 1200mA.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Range1200mA()
        {
            ApplyCurrentRange(CalibrationChannel.I_1200mA);
        }

        /// <summary>
        /// Set the current range of the DPS channels.
        /// </summary>
        /// <param name="currentRange">CalibrationChannel</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyCurrentRange(CalibrationChannel currentRange)
        {
            try
            {
                Dictionary<int, List<int>> hPerSocketChannelList;
                Dictionary<int, List<List<int>>> chPerSocketMultiChannelList;

                // Cards are grouped by hardware version. Each group gets its own dispatch so the
                // meter state can point at that group while the command runs.
                HandleReorganizer.GroupByHardwareVersion(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, out hPerSocketChannelList, out chPerSocketMultiChannelList);

                // Walks the two dictionaries side by side by position, so both must hold their
                // groups in the same order.
                for (int i = 0; i < hPerSocketChannelList.Count; i++)
                {
                    // Points the meter state at this group's key for the duration of the dispatch.
                    ChannelMeterState.SetCurrentIndex(hPerSocketChannelList.ElementAt(i).Key);

                    ArrayList respList = new ArrayList();
                    ArrayList parameter = new ArrayList();
                    parameter.Add(currentRange);
                    FunctionDispatcher.DispatchFunction(hPerSocketChannelList.ElementAt(i).Value, chPerSocketMultiChannelList.ElementAt(i).Value, hPerSocketChannelList.ElementAt(i).Value.Count, SmuCommand.SetCurrentRange, parameter, ref respList, true);

                    // The index is cleared only when the dispatch returns normally. If the
                    // dispatch throws, the index keeps its last value.
                    ChannelMeterState.SetCurrentIndex(-1);
                }
            }
            catch (ErrorHandler.Models.SITEException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
