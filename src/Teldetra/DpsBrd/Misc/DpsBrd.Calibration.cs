/*
 * Sends the board's calibration reload, disable and enable commands to the handles and channels
 * held in the shared static ChannelProperties, so Slot or FromSerialNo must fill it first. Each
 * method dispatches one command with empty input and output lists and ignores the outputs.
 * SITEException is rethrown, while any other exception is logged and swallowed, so the method
 * returns normally.
 */
#pragma warning disable 1591

namespace Teldetra.DpsBrd.Misc
{
    using ErrorHandler.Models;
    using Teldetra.ChannelParse;
    using Teldetra.Dps;
    using Teldetra.Models;
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using BoardControl;
    using Smu.Commands;

    public partial class DpsBrd
    {
        /// <summary>
        /// Asks the selected boards to reload their calibration. No arguments are sent, and
        /// whatever the dispatcher writes into outputs is discarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReloadCalibration()
        {
            try
            {
                ArrayList outputs = new ArrayList();
                ArrayList inputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DpsBrdCalibrationReload, inputs, ref outputs, true);
            }
            catch (SITEException)
            {
                // Rethrown unchanged so SITE errors reach the caller instead of only being logged
                // below.
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Same dispatch pattern as ReloadCalibration, with the disable command. A caller learns of
        /// a non-SITE failure only through the error log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CalibrationDisable()
        {
            try
            {
                ArrayList outputs = new ArrayList();
                ArrayList inputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DpsBrdCalibrationDisable, inputs, ref outputs, true);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Counterpart of CalibrationDisable, dispatched the same way with the enable command.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CalibrationEnable()
        {
            try
            {
                ArrayList outputs = new ArrayList();
                ArrayList inputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DpsBrdCalibrationEnable, inputs, ref outputs, true);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
