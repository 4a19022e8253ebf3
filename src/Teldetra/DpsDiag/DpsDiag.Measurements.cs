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
        /// Switches the selected channels to TSEN mode, reads one value per TransistorTestSelect
        /// member, then restores UserR mode. The result maps module name to sensor name to reading.
        /// It stays null if any non-SITE exception occurs, and enabelGPO is not read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTemperature(out Dictionary<string, Dictionary<string, double>> channelAllModuleTemperature, bool enabelGPO = true)
        {
            channelAllModuleTemperature = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                ArrayList a1Outputs = new ArrayList();
                List<List<int>> deviceGpo = null;
                List<List<int>> deviceDutContact = null;

                a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.TSEN);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                // The GPO state returned by SetMode is kept so the same state can be handed back
                // when UserR mode is restored.
                deviceGpo = (List<List<int>>)a1Outputs[0];

                Dictionary<string, Dictionary<string, double>> dicModuleNameValue_Inside = new Dictionary<string, Dictionary<string, double>>();
                foreach (TransistorTestSelect loopEnum in Enum.GetValues(typeof(TransistorTestSelect)))
                {
                    a1Outputs = new ArrayList();
                    a1Inputs = new ArrayList();
                    a1Inputs.Add(loopEnum);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.TSENSESelect, a1Inputs, ref a1Outputs, false);
                    // Waits 100 after each sensor select before reading the meter, so the reading
                    // follows the newly selected input.
                    Teldetra.Dps.Dps.Wait(100);
                    a1Inputs = new ArrayList();
                    a1Outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);

                    foreach (var item in (Dictionary<string, double>)a1Outputs[0])
                    {
                        // The first reading for a module creates its inner dictionary; later
                        // sensors are added to it. A repeated sensor name for the same module
                        // would throw from Add.
                        if (dicModuleNameValue_Inside.ContainsKey(item.Key))
                            dicModuleNameValue_Inside[item.Key].Add(loopEnum.ToString(), item.Value);
                        else
                            dicModuleNameValue_Inside.Add(item.Key, new Dictionary<string, double>() { { loopEnum.ToString(), item.Value } });
                    }
                }

                // a1Inputs is the list the meter read used, which had no items added, so UserR,
                // deviceGpo and deviceDutContact land at indexes 0 to 2. deviceDutContact is null
                // here.
                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Inputs.Add(deviceDutContact);
                a1Outputs = new ArrayList();
                // Only this restoring SetMode passes true as the last argument; every earlier call
                // passes false.
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                // The result is assigned only after the mode has been restored, so an exception on
                // the way leaves the out value null.
                channelAllModuleTemperature = dicModuleNameValue_Inside;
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
        /// Takes one TSEN reading per module, with no sensor loop, then restores UserR mode. The
        /// dictionary maps module name to value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetTSENSEMeasout(out Dictionary<string, double> dicChannelModuleTemperature)
        {
            dicChannelModuleTemperature = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                ArrayList a1Outputs = new ArrayList();
                List<List<int>> deviceGpo = null;
                List<List<int>> deviceDutContact = null;

                a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.TSEN);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                deviceGpo = (List<List<int>>)a1Outputs[0];

                // Waits 3 after switching to TSEN mode before reading the meter.
                Teldetra.Dps.Dps.Wait(3);
                a1Inputs = new ArrayList();
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);
                Dictionary<string, double> dicModuleNameValue_Inside = (Dictionary<string, double>)a1Outputs[0];

                // Reuses the empty list from the meter read, so the restore arguments start at
                // index 0.
                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Inputs.Add(deviceDutContact);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                dicChannelModuleTemperature = dicModuleNameValue_Inside;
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
        /// Enters TestMode, reads one value per BlockSelectLow member through DiagSelect, then
        /// restores UserR mode. The result maps module to block name to reading.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDiagA(out Dictionary<string, Dictionary<string, double>> channelDiagAModuleNameValue)
        {
            channelDiagAModuleNameValue = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.TestMode);
                ArrayList a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                List<List<int>> deviceGpo = (List<List<int>>)a1Outputs[0];

                Dictionary<string, Dictionary<string, double>> dicModuleNameValue_Inside = new Dictionary<string, Dictionary<string, double>>();
                foreach (BlockSelectLow loopEnum in Enum.GetValues(typeof(BlockSelectLow)))
                {
                    a1Outputs = new ArrayList();
                    a1Inputs = new ArrayList();
                    a1Inputs.Add(loopEnum);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DiagSelect, a1Inputs, ref a1Outputs, false);
                    // Waits 1 between selecting a diagnostic block and reading it.
                    Teldetra.Dps.Dps.Wait(1);
                    a1Inputs = new ArrayList();
                    a1Outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);

                    foreach (var item in (Dictionary<string, double>)a1Outputs[0])
                    {
                        if (dicModuleNameValue_Inside.ContainsKey(item.Key))
                            dicModuleNameValue_Inside[item.Key].Add(loopEnum.ToString(), item.Value);
                        else
                            dicModuleNameValue_Inside.Add(item.Key, new Dictionary<string, double>() { { loopEnum.ToString(), item.Value } });
                    }
                }

                // The restore passes only the mode and the GPO state, without the DUT contact
                // entry that the temperature methods add.
                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                channelDiagAModuleNameValue = dicModuleNameValue_Inside;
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
        /// Same sequence as GetDiagA, but in IVOS mode and walking BlockSelectHigh members.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDiagB(out Dictionary<string, Dictionary<string, double>> channelDiagBModuleNameValue)
        {
            channelDiagBModuleNameValue = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.IVOS);
                ArrayList a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                List<List<int>> deviceGpo = (List<List<int>>)a1Outputs[0];

                Dictionary<string, Dictionary<string, double>> dicModuleNameValue_Inside = new Dictionary<string, Dictionary<string, double>>();
                foreach (BlockSelectHigh loopEnum in Enum.GetValues(typeof(BlockSelectHigh)))
                {
                    a1Outputs = new ArrayList();
                    a1Inputs = new ArrayList();
                    a1Inputs.Add(loopEnum);
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DiagSelect, a1Inputs, ref a1Outputs, false);
                    Teldetra.Dps.Dps.Wait(1);
                    a1Inputs = new ArrayList();
                    a1Outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);

                    foreach (var item in (Dictionary<string, double>)a1Outputs[0])
                    {
                        if (dicModuleNameValue_Inside.ContainsKey(item.Key))
                            dicModuleNameValue_Inside[item.Key].Add(loopEnum.ToString(), item.Value);
                        else
                            dicModuleNameValue_Inside.Add(item.Key, new Dictionary<string, double>() { { loopEnum.ToString(), item.Value } });
                    }
                }

                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                channelDiagBModuleNameValue = dicModuleNameValue_Inside;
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
        /// Enters UnitIDP mode and takes one reading per KSenseChannel member. No select command is
        /// sent inside the loop, so each member is only a label for the next reading in turn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetKSense(out Dictionary<string, Dictionary<string, double>> channelKSenseModuleNameValue)
        {
            channelKSenseModuleNameValue = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.UnitIDP);
                ArrayList a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                List<List<int>> deviceGpo = (List<List<int>>)a1Outputs[0];

                Dictionary<string, Dictionary<string, double>> dicModuleNameValue_Inside = new Dictionary<string, Dictionary<string, double>>();
                foreach (KSenseChannel loopEnum in Enum.GetValues(typeof(KSenseChannel)))
                {
                    // The wait comes before each read, since no select step precedes it.
                    Teldetra.Dps.Dps.Wait(1);

                    a1Inputs = new ArrayList();
                    a1Outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);

                    foreach (var item in (Dictionary<string, double>)a1Outputs[0])
                    {
                        if (dicModuleNameValue_Inside.ContainsKey(item.Key))
                            dicModuleNameValue_Inside[item.Key].Add(loopEnum.ToString(), item.Value);
                        else
                            dicModuleNameValue_Inside.Add(item.Key, new Dictionary<string, double>() { { loopEnum.ToString(), item.Value } });
                    }
                }

                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                channelKSenseModuleNameValue = dicModuleNameValue_Inside;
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
        /// Enters IClamp mode and takes one reading per DutGroundSelect member. As in GetKSense,
        /// nothing is selected per member; the enum names only label the readings in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDUTGNDSense(out Dictionary<string, Dictionary<string, double>> channelDUTGNDSenseModuleNameValue)
        {
            channelDUTGNDSenseModuleNameValue = null;
            try
            {
                ArrayList a1Inputs = new ArrayList();
                a1Inputs.Add(CommandCode.ForceMode.IClamp);
                ArrayList a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, false);
                List<List<int>> deviceGpo = (List<List<int>>)a1Outputs[0];

                Dictionary<string, Dictionary<string, double>> dicModuleNameValue_Inside = new Dictionary<string, Dictionary<string, double>>();
                foreach (DutGroundSelect loopEnum in Enum.GetValues(typeof(DutGroundSelect)))
                {
                    Teldetra.Dps.Dps.Wait(1);

                    a1Inputs = new ArrayList();
                    a1Outputs = new ArrayList();
                    FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.MeterGetResult, a1Inputs, ref a1Outputs, false);

                    foreach (var item in (Dictionary<string, double>)a1Outputs[0])
                    {
                        if (dicModuleNameValue_Inside.ContainsKey(item.Key))
                            dicModuleNameValue_Inside[item.Key].Add(loopEnum.ToString(), item.Value);
                        else
                            dicModuleNameValue_Inside.Add(item.Key, new Dictionary<string, double>() { { loopEnum.ToString(), item.Value } });
                    }
                }

                a1Inputs.Add(CommandCode.ForceMode.UserR);
                a1Inputs.Add(deviceGpo);
                a1Outputs = new ArrayList();
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.SetMode, a1Inputs, ref a1Outputs, true);
                channelDUTGNDSenseModuleNameValue = dicModuleNameValue_Inside;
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
