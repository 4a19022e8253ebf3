/*
 * Sends two DPS measurement commands over the handles, channel numbers and card count held by
 * Dps.DpsCardContext. GetTemperatureByGPO seeds the response list with a dictionary and reads
 * index 0 back as its result. SelectTsense passes the sampling selection as the single argument.
 * Both rethrow SITEException and log any other exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ins.Models;
using Teldetra;
using Teldetra.Dps;
using Ins.ChannelParse;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using Transistor.Testing;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that supply DPS channel measure methods to tester. 
    /// </summary>
    public class DpsChannelMeter
    {
        /// <summary>
        /// Get the 4-bits temperature info, measured by the DPS power channels.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTemperatureByGPO(out Dictionary<string, double> results)
        {
            // Assigned before the try block, so the out parameter always holds a dictionary, even
            // when a logged exception ends the method early.
            results = new Dictionary<string, double>();

            try
            {
                ArrayList readings = new ArrayList();
                // The dictionary sits at index 0 of the list passed by ref, and the cast below
                // reads index 0 back.
                readings.Add(results);
                // Left empty because the temperature command takes no arguments.
                ArrayList arguments = new ArrayList();
                FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.MeterGetTemperatureByGPO, arguments, ref readings, true);

                // If index 0 is not a Dictionary<string, double>, the resulting
                // InvalidCastException is logged and results keeps the dictionary created above.
                results = (Dictionary<string, double>)readings[0];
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

        /// <summary>
        /// Select the channel for current and voltage sampling.
        /// </summary>
        /// <param name="s">TransistorTestSelect.C/V</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SelectTsense(TransistorTestSelect s)
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // The TransistorTestSelect value is the only argument of TSENSESelect.
                parameter.Add(s);
                FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.TSENSESelect, parameter, ref respList, true);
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
