/*
 * Runs diagnostic readbacks on the DPS channels held in the shared static ChannelProperties. Each
 * method sends SetMode with a diagnostic force mode and keeps the readback it returns. It then
 * reads the meter, either once or once per value of an enum, sometimes after a select command and
 * a wait. Finally it sends SetMode with UserR and the saved readback. Only that last dispatch
 * passes true as the final argument. The out parameter is set to null first and gets the readings
 * only after the restore returns. SITEException propagates, and other exceptions are logged and
 * leave the out parameter null.
 */
#pragma warning disable 1591

namespace Teldetra.DpsDiag
{
    using ErrorHandler.Models;
    using Teldetra.ChannelParse;
    using Teldetra.Dps;
    using Teldetra.Models;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using BoardControl;
    using Smu.Commands;
    using Transistor.Testing;
    using Analog.BlockControl;
    using Analog.BlockControlLow;
    using Dut.Routing;

    public partial class DpsDiag
    {
        #region GetTemperature

        /// <summary>
        /// Builds a map from each meter result key to the TransistorTestSelect names and their
        /// readings. Example: two selections S1 and S2 whose reads return {a:1.2} and {a:1.3} give
        /// {a:{S1:1.2, S2:1.3}}.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTemperature(out Dictionary<string, Dictionary<string, double>> channelAllModuleTemperature, bool enabelGPO = true)
        {
            // Set first because an out parameter must be assigned on every path, including the
            // catch that swallows non-SITE exceptions. In that case callers see null.
            channelAllModuleTemperature = null;
            try
            {
                ArrayList inputs = new ArrayList();
                ArrayList outputs = new ArrayList();
                List<List<int>> forceModeReadBack = null;
                List<List<int>> measureModeReadBack = null;

                inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.TSEN);
                outputs = new ArrayList();
                // The cast that follows expects SetMode to put a List<List<int>> at outputs[0].
                // Any other type throws InvalidCastException, which the general catch logs.
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                // The mode field returned by SetMode is kept so the same mode can be handed back
                // when UserR mode is restored.
                forceModeReadBack = (List<List<int>>)outputs[0];

                Dictionary<string, Dictionary<string, double>> readings = new Dictionary<string, Dictionary<string, double>>();
                // Enum.GetValues yields values in ascending numeric order, so each selection gets
                // one select, wait and meter read in that order.
                foreach (TransistorTestSelect selection in Enum.GetValues(typeof(TransistorTestSelect)))
                {
                    outputs = new ArrayList();
                    inputs = new ArrayList();
                    inputs.Add(selection);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.TSENSESelect, inputs, ref outputs, false);
                    // A pause of 100 between selecting and reading, where the diagnostic loops
                    // below use 1.
                    Teldetra.Dps.Dps.Wait(100);
                    inputs = new ArrayList();
                    outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);

                    // outputs[0] must be a Dictionary<string, double>. A new key starts an inner
                    // dictionary, and a known key gains one entry per selection. If two enum
                    // members share an underlying value, both ToString to the same name, so Add
                    // throws ArgumentException. That exception is logged and the out parameter
                    // stays null.
                    foreach (var item in (Dictionary<string, double>)outputs[0])
                    {
                        if (readings.ContainsKey(item.Key))
                            readings[item.Key].Add(selection.ToString(), item.Value);
                        else
                            readings.Add(item.Key, new Dictionary<string, double>() { { selection.ToString(), item.Value } });
                    }
                }

                // inputs is the list the meter read used, which had no items added, so UserR,
                // forceModeReadBack and measureModeReadBack land at indexes 0 to 2.
                // measureModeReadBack is null here.
                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                inputs.Add(measureModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                // Assigned only after the restore dispatch, so a failure there leaves the caller
                // with null even though readings were collected.
                channelAllModuleTemperature = readings;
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

        #endregion GetTemperature

        #region TSENSE=Meas out

        /// <summary>
        /// Single-read form of GetTemperature. It sets TSEN, waits 3, reads the meter once with no
        /// selection, and returns that flat dictionary keyed by meter result key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTSENSEMeasout(out Dictionary<string, double> dicChannelModuleTemperature)
        {
            dicChannelModuleTemperature = null;
            try
            {
                ArrayList inputs = new ArrayList();
                ArrayList outputs = new ArrayList();
                List<List<int>> forceModeReadBack = null;
                List<List<int>> measureModeReadBack = null;

                inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.TSEN);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                forceModeReadBack = (List<List<int>>)outputs[0];

                Teldetra.Dps.Dps.Wait(3);
                inputs = new ArrayList();
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);
                Dictionary<string, double> readings = (Dictionary<string, double>)outputs[0];

                // As in GetTemperature, the restore reuses the empty inputs list from the meter
                // read, so its three arguments sit at indexes 0 to 2.
                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                inputs.Add(measureModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                dicChannelModuleTemperature = readings;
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

        #endregion TSENSE=Meas out

        #region GetDiagA

        /// <summary>
        /// Sets TestMode, then for each BlockSelectLow value sends DiagSelect, waits 1 and reads
        /// the meter. The readings are nested by result key and selection name, as in
        /// GetTemperature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDiagA(out Dictionary<string, Dictionary<string, double>> channelDiagAModuleNameValue)
        {
            channelDiagAModuleNameValue = null;
            try
            {
                ArrayList inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.TestMode);
                ArrayList outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                // Saved so the final SetMode can send this TestMode readback back along with
                // UserR.
                List<List<int>> forceModeReadBack = (List<List<int>>)outputs[0];

                Dictionary<string, Dictionary<string, double>> readings = new Dictionary<string, Dictionary<string, double>>();
                foreach (BlockSelectLow selection in Enum.GetValues(typeof(BlockSelectLow)))
                {
                    outputs = new ArrayList();
                    inputs = new ArrayList();
                    inputs.Add(selection);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DiagSelect, inputs, ref outputs, false);
                    Teldetra.Dps.Dps.Wait(1);
                    inputs = new ArrayList();
                    outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);

                    foreach (var item in (Dictionary<string, double>)outputs[0])
                    {
                        if (readings.ContainsKey(item.Key))
                            readings[item.Key].Add(selection.ToString(), item.Value);
                        else
                            readings.Add(item.Key, new Dictionary<string, double>() { { selection.ToString(), item.Value } });
                    }
                }

                // The restore passes only the mode and the saved force mode, without the measure
                // mode entry that the temperature methods add.
                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                channelDiagAModuleNameValue = readings;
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

        #endregion GetDiagA

        #region GetDiagB

        /// <summary>
        /// Same flow as GetDiagA, but with IVOS as the force mode and BlockSelectHigh as the
        /// selection enum. Its restore also sends two arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDiagB(out Dictionary<string, Dictionary<string, double>> channelDiagBModuleNameValue)
        {
            channelDiagBModuleNameValue = null;
            try
            {
                ArrayList inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.IVOS);
                ArrayList outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                List<List<int>> forceModeReadBack = (List<List<int>>)outputs[0];

                Dictionary<string, Dictionary<string, double>> readings = new Dictionary<string, Dictionary<string, double>>();
                foreach (BlockSelectHigh selection in Enum.GetValues(typeof(BlockSelectHigh)))
                {
                    outputs = new ArrayList();
                    inputs = new ArrayList();
                    inputs.Add(selection);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DiagSelect, inputs, ref outputs, false);
                    Teldetra.Dps.Dps.Wait(1);
                    inputs = new ArrayList();
                    outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);

                    foreach (var item in (Dictionary<string, double>)outputs[0])
                    {
                        if (readings.ContainsKey(item.Key))
                            readings[item.Key].Add(selection.ToString(), item.Value);
                        else
                            readings.Add(item.Key, new Dictionary<string, double>() { { selection.ToString(), item.Value } });
                    }
                }

                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                channelDiagBModuleNameValue = readings;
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

        #endregion GetDiagB

        #region GetKSense

        /// <summary>
        /// Sets UnitIDP and takes one meter reading per KSenseChannel value. No select command is
        /// sent in the loop, so each enum value serves only as the inner key for one wait-and-read
        /// pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetKSense(out Dictionary<string, Dictionary<string, double>> channelKSenseModuleNameValue)
        {
            channelKSenseModuleNameValue = null;
            try
            {
                ArrayList inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.UnitIDP);
                ArrayList outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                List<List<int>> forceModeReadBack = (List<List<int>>)outputs[0];

                Dictionary<string, Dictionary<string, double>> readings = new Dictionary<string, Dictionary<string, double>>();
                foreach (KSenseChannel selection in Enum.GetValues(typeof(KSenseChannel)))
                {
                    // The only pacing between consecutive reads in this loop.
                    Teldetra.Dps.Dps.Wait(1);

                    inputs = new ArrayList();
                    outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);

                    foreach (var item in (Dictionary<string, double>)outputs[0])
                    {
                        if (readings.ContainsKey(item.Key))
                            readings[item.Key].Add(selection.ToString(), item.Value);
                        else
                            readings.Add(item.Key, new Dictionary<string, double>() { { selection.ToString(), item.Value } });
                    }
                }

                // After the loop, inputs is the empty list from the last meter read, so UserR and
                // the readback land at indexes 0 and 1. If the enum had no values, inputs would
                // still hold UnitIDP from the first SetMode and the restore arguments would start
                // at index 1.
                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                channelKSenseModuleNameValue = readings;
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

        #endregion GetKSense

        #region GetDUTGNDSense

        /// <summary>
        /// Same pattern as GetKSense, with IClamp as the force mode and DutGroundSelect values as
        /// inner keys. No selection command is sent per value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDUTGNDSense(out Dictionary<string, Dictionary<string, double>> channelDUTGNDSenseModuleNameValue)
        {
            channelDUTGNDSenseModuleNameValue = null;
            try
            {
                ArrayList inputs = new ArrayList();
                inputs.Add(CommandCode.ForceMode.IClamp);
                ArrayList outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, false);
                List<List<int>> forceModeReadBack = (List<List<int>>)outputs[0];

                Dictionary<string, Dictionary<string, double>> readings = new Dictionary<string, Dictionary<string, double>>();
                foreach (DutGroundSelect selection in Enum.GetValues(typeof(DutGroundSelect)))
                {
                    Teldetra.Dps.Dps.Wait(1);

                    inputs = new ArrayList();
                    outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, inputs, ref outputs, false);

                    foreach (var item in (Dictionary<string, double>)outputs[0])
                    {
                        if (readings.ContainsKey(item.Key))
                            readings[item.Key].Add(selection.ToString(), item.Value);
                        else
                            readings.Add(item.Key, new Dictionary<string, double>() { { selection.ToString(), item.Value } });
                    }
                }

                inputs.Add(CommandCode.ForceMode.UserR);
                inputs.Add(forceModeReadBack);
                outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, inputs, ref outputs, true);
                // Readings are handed out only once the UserR restore has been dispatched.
                channelDUTGNDSenseModuleNameValue = readings;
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

        #endregion GetDUTGNDSense
    }
}
