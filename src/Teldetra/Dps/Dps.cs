/*
 * Drives DPS channels on the tester cards. Channels fills a static channel context, and each
 * instance method then sends SMU commands through FunctionDispatcher to the handles and channel
 * numbers held there, not to anything stored in the instance. Commands that depend on the card
 * hardware version split the handles into version groups. Before each group's dispatch they set
 * the ChannelMeterState model index to that version, and afterwards they set it back to -1.
 * Connect, clamp and scope reads first query hardware state such as force mode, current range or
 * trigger lanes, validate it, and only then send the acting command. The public methods rethrow
 * SITEException and log any other exception, returning -1 where an int is expected.
 */
namespace Teldetra.Dps
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using ErrorHandler.Models;
    using LogManagement;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Teldetra.Models;

    /// <summary>
    /// DPS module object class.
    /// </summary>
    public class Dps
    {
        #region //Declarations
        /// <summary>
        /// Static and shared by every Dps instance. Channels writes the parsed handles, channel
        /// numbers, card count and slot names here, and every command method reads them. A Dps
        /// object therefore acts on whatever channel list was parsed last, not on the list it was
        /// returned with.
        /// </summary>
        internal static ChannelListProperties<Dps> DpsCardContext = new ChannelListProperties<Dps>();
        #endregion

        #region //Functions
        /// <summary>
        /// This function is used to perform merge 2 operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Merge2()
        {
            // Sets up two-channel merging in a fixed order. Masters and slaves are both
            // disconnected, slaves go to high impedance, then masters and slaves are switched into
            // their roles. The model index comes from the first slot name in the context, so that
            // one card's hardware ID is used for the whole sequence.
            try
            {
                //Check if function is allowed to execute.
                this.ValidateMerge(2);
                // Master mode and its release zero the force DAC through the calibration tables,
                // so a model index must be set; the zero code is the same for every version.
                ChannelMeter.ChannelMeterState.SetCurrentIndex(DpsCardInitialization.CardInitializer.Cards.GetHardwareIDBySlotName(DpsCardContext.SlotNameList.FirstOrDefault()));

                //Declaration(s)****************************************************
                ArrayList arguments = new ArrayList();
                // The same empty arguments list and the same results list are passed to every
                // dispatch below. The results list is never read in this method.
                ArrayList results = new ArrayList();
                //******************************************************************

                //Merge functionality..
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2MasterChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Disconnect),
                    arguments, ref results,
                    false);

                // Slaves get the same disconnect as the masters, so both lists are disconnected
                // before any mode change is sent.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Disconnect),
                    arguments, ref results,
                    false);

                // High impedance is applied to the slaves only after they are disconnected and
                // before master mode is set.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SlavehiZ),
                    arguments, ref results,
                    false);

                // Master mode is sent before slave mode, while the model index set above is still
                // in force.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2MasterChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SetMasterMode),
                    arguments, ref results,
                    false);

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SetSlaveMode),
                    arguments, ref results,
                    false);
                // Returns the model index to -1, the same value the grouped methods in this class
                // restore after each dispatch.
                ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
            }
            catch (SITEException)
            {
                // SITEException passes to the caller unchanged. This catch must stay ahead of the
                // catch for Exception, which would otherwise take it.
                throw;
            }
            catch (Exception exp)
            {
                // Any other failure is logged with its stack trace and swallowed. The caller sees
                // a normal return even if only some of the dispatches ran.
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to perform merge 4 operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Merge4()
        {
            // Runs the same sequence as Merge2, but on the four-channel master and slave lists,
            // and ends with a SlaveOn sent to the slaves.
            try
            {
                //Check if function is allowed to execute.
                this.ValidateMerge(4);
                // The model index is set as in Merge2.
                ChannelMeter.ChannelMeterState.SetCurrentIndex(DpsCardInitialization.CardInitializer.Cards.GetHardwareIDBySlotName(DpsCardContext.SlotNameList.FirstOrDefault()));

                //Declaration(s)****************************************************
                ArrayList arguments = new ArrayList();
                ArrayList results = new ArrayList();
                //******************************************************************

                //Merge functionality..
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4MasterChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Disconnect),
                    arguments, ref results,
                    false);

                // As in Merge2, slaves are disconnected after the masters and before high
                // impedance is applied.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Disconnect),
                    arguments, ref results,
                    false);

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SlavehiZ),
                    arguments, ref results,
                    false);

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4MasterChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SetMasterMode),
                    arguments, ref results,
                    false);

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SetSlaveMode),
                    arguments, ref results,
                    false);

                // SlaveOn runs only once the slaves are in slave mode. Merge2 sends no such step.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.SlaveOn),
                    arguments, ref results,
                    false);
                // Clears the model index only after the final SlaveOn dispatch.
                ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to disable merge operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MergeDisable()
        {
            // Undoes whichever merges are configured. Each group is released only when its master
            // list is non-null and non-empty, so with no merge set the call only sets and clears
            // the model index. When both groups exist, the two-channel group is released first.
            try
            {
                //Declaration(s)****************************************************
                ArrayList arguments = new ArrayList();
                ArrayList results = new ArrayList();
                //******************************************************************
                // The model index is set as in Merge2.
                ChannelMeter.ChannelMeterState.SetCurrentIndex(DpsCardInitialization.CardInitializer.Cards.GetHardwareIDBySlotName(DpsCardContext.SlotNameList.FirstOrDefault()));

                //Merge disable functionality..
                if (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2MasterChannelList != null && DpsCardInitialization.CardInitializer.ChannelProperties.Merge2MasterChannelList.Count > 0)
                {
                    // Release runs in reverse of setup: slaves to high impedance, then slave mode
                    // released, then master mode released last.
                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2SlaveChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.SlavehiZ),
                        arguments, ref results,
                        false);

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2SlaveChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.ReleaseSlaveMode),
                        arguments, ref results,
                        false);

                    // Masters are released only after their slaves have left slave mode.
                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge2MasterChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.ReleaseMasterMode),
                        arguments, ref results,
                        false);
                }

                // Checked independently of the two-channel group, so one call can release both
                // groups.
                if (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4MasterChannelList != null && DpsCardInitialization.CardInitializer.ChannelProperties.Merge4MasterChannelList.Count > 0)
                {
                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.SlavehiZ),
                        arguments, ref results,
                        false);

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4SlaveChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.ReleaseSlaveMode),
                        arguments, ref results,
                        false);

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        DpsCardContext.HandleList,
                        (DpsCardInitialization.CardInitializer.ChannelProperties.Merge4MasterChannelList),
                        DpsCardContext.CardCount,
                        (Smu.Commands.SmuCommand.ReleaseMasterMode),
                        arguments, ref results,
                        false);
                }
                ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to validate merge function execution.
        /// </summary>
        /// <param name="mergeValue"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ValidateMerge(int mergeValue)
        {
        }

        /// <summary>
        /// This function is used to validate merge 4 function execution.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ValidateMerge4()
        {

        }
        #endregion

        #region // Public Functions
        /// <summary>
        /// This function is used to wait for specified duration.
        /// </summary>
        /// <param name="wait_ms">Wait duration (in ms)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Wait(long wait_ms)
        {
            // Busy-waits by writing 0 to register 32 of the first card handle over and over until
            // the timer reports a timeout. It needs at least one card handle, and it returns only
            // on timeout or on an exception.
            try
            {
                // The resource check runs before the timer is created, so its time is not part of
                // the wait.
                CardValidation.CardChecker.CheckResourceParse();
                SiteTimer.TimerOut myTimer = new SiteTimer.TimerOut(wait_ms);
                // The timer is restarted right before the loop, so the wait is counted from this
                // point.
                myTimer.Restart();
                do
                {
                    // This is a do-while loop, so at least one register write happens even when
                    // wait_ms is zero or negative.
                    HardwareAccess.RegisterAccessor.WriteRegister((int)DpsCardInitialization.CardInitializer.Cards.handleList[0], 32, 0);
                } while (!myTimer.IsTimeOut());

                myTimer.Close();
            }

            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to wait for specified duration.
        /// </summary>
        /// <param name="wait_ms">Wait duration (in ms)</param> 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Wait(double wait_ms)
        {
            // Uses the same loop as the long overload, built from the double value, but it ends
            // when IsTimeOut_us is true instead of IsTimeOut.
            try
            {
                CardValidation.CardChecker.CheckResourceParse();
                SiteTimer.TimerOut myTimer = new SiteTimer.TimerOut(wait_ms);
                myTimer.Restart();
                do
                {
                    // As in the long overload, the register is written at least once before the
                    // timeout is checked.
                    HardwareAccess.RegisterAccessor.WriteRegister((int)DpsCardInitialization.CardInitializer.Cards.handleList[0], 32, 0);
                } while (!myTimer.IsTimeOut_us());
                myTimer.Close();
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to assign channel(s) to DPS object.
        /// </summary>
        /// <param name="channelList">Positive integer(s) in the range of 1-48. 
        /// i.e. '1', '1,2', '1:4', '1,5:7,8:13,15'</param>
        /// <returns>DPS object with channel(s) added in it.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dps Channels(string channelList)
        {
            // Parses channelList, for example '1,5:7', into the shared DpsCardContext through the
            // ref argument. It always returns a new Dps. Because every Dps reads the same static
            // context, the returned object carries no channels of its own.
            try
            {
                //Declaration(s)********************************************************
                string errMsg = "";
                //**********************************************************************

                CardValidation.CardChecker.CheckResourceParse();

                //Handle or drive the function to stop proceed further.
                if (Teldetra.ChannelParse.Channel<Dps>.ParseSingleAndMergerMixChannels(
                    channelList,
                    DpsCardInitialization.CardInitializer.Cards,
                    DpsCardInitialization.CardInitializer.ChannelProperties,
                    ref DpsCardContext,
                    ref errMsg) == false)
                {
                    return new Dps();
                }

                //Pass the updated channel list with object.
                DpsCardContext.ObjChannels = new Dps();
                // On success the new object is kept in ObjChannels, and that same object is
                // returned.
                return DpsCardContext.ObjChannels;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
                // Logged failures return a new Dps rather than null, so a call chained on the
                // result does not meet a null reference.
                return new Dps();
            }
        }

        /// <summary>
        /// Status enum of forced mode.
        /// </summary>
        public DpsForceMode Mode
        {
            // Each access builds a new DpsForceMode and keeps no state between reads. The Gate,
            // VoltageRange, CurrentRange and Meter properties follow the same pattern.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DpsForceMode();
            }
        }

        /// <summary>
        /// Status enum of gate.
        /// </summary>
        public DpsGate Gate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DpsGate();
            }
        }

        /// <summary>
        /// Status enum of voltage range.
        /// </summary>
        public DpsVoltageRange VoltageRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DpsVoltageRange();
            }
        }

        /// <summary>
        /// Status enum of current range.
        /// </summary>
        public DpsCurrentRange CurrentRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DpsCurrentRange();
            }
        }

        /// <summary>
        /// This function is used to connect channel(s) to DUT.
        /// </summary>
        /// <param name="allowHotSwitch">Hot switching approach is on/off.</param>
        /// <returns>Connection request status.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Connect(bool allowHotSwitch = false)
        {
            // Reads the force mode of every selected channel and passes the channel-to-mode map to
            // ReportConnectFailure. It then sends Connect with the hot switch flag. The result is
            // element 0 of the Connect dispatch's results, cast to int.
            try
            {
                //Declaration(s)********************************************************
                ArrayList arguments = new ArrayList();
                ArrayList results = new ArrayList();
                //**********************************************************************

                //Checks any force mode already enabled.
                BoardControl.FunctionDispatcher.DispatchFunction(
                   DpsCardContext.HandleList,
                   DpsCardContext.ChannelNoList,
                   DpsCardContext.CardCount,
                   (Smu.Commands.SmuCommand.GetForceMode),
                   arguments, ref results,
                   false);

                //Gets forced mode.
                Dictionary<string, int> forcedMode = (Dictionary<string, int>)results[0];
                // Channels in high impedance are reported before they are connected.
                DpsStateChecks.DpsStateChecker.ReportConnectFailure(forcedMode);

                //Connect functionality.
                arguments = new ArrayList();
                // The flag is the only argument Connect receives. Both lists are rebuilt, so
                // neither the force-mode arguments nor the force-mode dictionary at results index
                // 0 carries over.
                arguments.Add(allowHotSwitch);
                results = new ArrayList();

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Connect),
                    arguments, ref results,
                    true);

                //Return the static check result value.
                return ((int)results[0]);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
                // Logged failures return -1. The caller cannot tell them apart by value from a
                // Connect status of -1.
                return -1;
            }
        }

        /// <summary>
        /// This function is used to disconnect channel(s) from DUT.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Disconnect()
        {
            // Disconnects every channel in the shared context in one dispatch with no arguments.
            // Nothing is read back.
            try
            {
                //Declaration(s)********************************************************
                ArrayList results = new ArrayList();
                ArrayList arguments = new ArrayList();
                //**********************************************************************

                //Disconnect functionality.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.Disconnect),
                    arguments, ref results,
                    true);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to connect channel(s) to DUT in high sense mode.
        /// </summary>
        /// <returns>Connection request status.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ConnectHighSense()
        {
            // Follows the same two steps as Connect. Force mode is read and checked by
            // ReportHighSenseFailure, then ConnectHighSense is sent with no arguments and element
            // 0 of its results is returned.
            try
            {
                //Declaration(s)********************************************************
                ArrayList arguments = new ArrayList();
                ArrayList results = new ArrayList();
                //**********************************************************************

                //Checks any force mode already enabled.
                BoardControl.FunctionDispatcher.DispatchFunction(
                     DpsCardContext.HandleList,
                     DpsCardContext.ChannelNoList,
                     DpsCardContext.CardCount,
                     (Smu.Commands.SmuCommand.GetForceMode),
                     arguments, ref results,
                     false);

                //Gets forced mode.
                Dictionary<string, int> forcedMode = (Dictionary<string, int>)results[0];
                // Channels that are forcing are reported before their high sense is connected.
                DpsStateChecks.DpsStateChecker.ReportHighSenseFailure(forcedMode);

                //ConnectHighSense functionality.
                arguments = new ArrayList();
                // Fresh lists make sure element 0 read below belongs to ConnectHighSense and not
                // to GetForceMode.
                results = new ArrayList();

                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.ConnectHighSense),
                    arguments, ref results,
                    true);

                //Return the static check result value.
                return ((int)results[0]);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
                return -1;
            }
        }

        /// <summary>
        /// This function is used to set output channel(s) level.
        /// </summary>
        /// <param name="voltage">Voltage mode level in volts</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetVoltage(double voltage)
        {
            // Checks the level against the voltage limits before any hardware is touched. It then
            // sends SetVoltage once per hardware version group, with the model index set to that
            // version.
            try
            {
                //Declaration(s)********************************************************
                Dictionary<int, List<int>> handlesByVersion;
                Dictionary<int, List<List<int>>> channelsByVersion;
                //**********************************************************************

                //Check voltage range.
                VoltageLimits.VoltageRangeLimiter.CheckVoltageRange(voltage);
                // Splits the shared handles and channel lists by card hardware version. For
                // example, three cards where two share a version give two groups, one with two
                // handles and their channel lists and one with a single handle. The loop reads
                // both dictionaries with the same k, so they must list their versions in the same
                // order.
                HardwareVersionGrouping.HandleReorganizer.GroupByHardwareVersion(DpsCardContext.HandleList, DpsCardContext.ChannelNoList, out handlesByVersion, out channelsByVersion);

                for (int k = 0; k < handlesByVersion.Count; k++)
                {
                    // The dictionary key is the hardware version, and it becomes the model index
                    // for this group's dispatch.
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(k).Key);

                    //Declaration(s)****************************************************
                    ArrayList results = new ArrayList();
                    ArrayList arguments = new ArrayList();
                    // Voltage is the only argument and is the same for every group; only the
                    // handles and channels change per iteration.
                    arguments.Add(voltage);
                    //******************************************************************

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        handlesByVersion.ElementAt(k).Value,
                        channelsByVersion.ElementAt(k).Value,
                        handlesByVersion.ElementAt(k).Value.Count,
                        (Smu.Commands.SmuCommand.SetVoltage),
                        arguments, ref results,
                        true);

                    // The index is cleared inside the loop, so each group starts from -1 before
                    // the next key is set.
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to set current clamp for output channel(s).
        /// </summary>
        /// <param name="currentClampHigh">Current clamp high value in amps</param>
        /// <param name="currentClampLow">Current clamp low value in amps</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentClamp(double currentClampHigh, double currentClampLow)
        {
            // Reads the current range of every channel and lets ReportCurrentClamp check both
            // clamp values against that map. It then sends SetCurrentClamp per hardware version
            // group. The range read is a single dispatch over all cards, made without a model
            // index.
            try
            {
                //Declaration(s)********************************************************
                ArrayList arguments = new ArrayList();
                ArrayList results = new ArrayList();
                //**********************************************************************

                //Check current range.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.GetCurrentRange),
                    arguments, ref results,
                    false);

                //Validate current input
                CurrentClampReporting.CurrentClampReporter.ReportCurrentClamp((Dictionary<string, int>)results[0], currentClampHigh, currentClampLow);
                // Grouping happens only after the clamp check, so a rejected value is reported
                // before any group is addressed.
                Dictionary<int, List<int>> handlesByVersion;
                Dictionary<int, List<List<int>>> channelsByVersion;
                HardwareVersionGrouping.HandleReorganizer.GroupByHardwareVersion(DpsCardContext.HandleList, DpsCardContext.ChannelNoList, out handlesByVersion, out channelsByVersion);

                // The loop mirrors SetVoltage: one dispatch per version, with the index set before
                // and cleared after.
                for (int k = 0; k < handlesByVersion.Count; k++)
                {
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(k).Key);

                    //Declaration(s)****************************************************
                    results = new ArrayList();
                    // The clamp values are added high first, then low, matching the parameter
                    // order.
                    arguments = new ArrayList();
                    arguments.Add(currentClampHigh);
                    arguments.Add(currentClampLow);
                    //******************************************************************

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        handlesByVersion.ElementAt(k).Value,
                        channelsByVersion.ElementAt(k).Value,
                        handlesByVersion.ElementAt(k).Value.Count,
                        (Smu.Commands.SmuCommand.SetCurrentClamp),
                        arguments, ref results,
                        true);

                    ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// Reads the meter result of each selected channel with one dispatch per hardware version
        /// group, and merges each group's channel-to-reading map into results. The status is the
        /// bitwise OR of the group statuses, so it is 0 only if every group returned 0; for
        /// example, statuses 1 and 2 give 3. On -1, results may still hold the groups read before
        /// the failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetResult(out Dictionary<string, double> results)
        {
            // Assigned before the try, so the out parameter is set on every path, including the
            // catch that returns -1.
            results = new Dictionary<string, double>();
            try
            {
                //Declaration(s)****************************************************
                ArrayList readings = new ArrayList();
                // readings is passed by ref as the output list. After each dispatch, element 0
                // holds that group's readings and element 1 holds its status.
                readings.Add(results);
                //******************************************************************

                //Declaration(s)********************************************************
                Dictionary<int, List<int>> handlesByVersion;
                Dictionary<int, List<List<int>>> channelsByVersion;
                HardwareVersionGrouping.HandleReorganizer.GroupByHardwareVersion(DpsCardContext.HandleList, DpsCardContext.ChannelNoList, out handlesByVersion, out channelsByVersion);
                // The OR starts from 0, so with no version groups the method returns 0 and an
                // empty map.
                int status = 0;
                for (int k = 0; k < handlesByVersion.Count; k++)
                {
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(k).Key);
                    ArrayList arguments = new ArrayList();
                    BoardControl.FunctionDispatcher.DispatchFunction(
                        handlesByVersion.ElementAt(k).Value,
                        channelsByVersion.ElementAt(k).Value,
                        handlesByVersion.ElementAt(k).Value.Count,
                        (Smu.Commands.SmuCommand.MeterGetResult),
                        arguments,
                        ref readings,
                        true);

                    // Dictionary.Add throws if a channel key is already present, for example when
                    // two groups report the same channel. That exception is caught below, and the
                    // method returns -1.
                    foreach (KeyValuePair<string, double> kvP in (Dictionary<string, double>)readings[0])
                    {
                        results.Add(kvP.Key, kvP.Value);
                    }

                    // Status accumulates across groups with OR, so a bit set by any group stays
                    // set.
                    status |= (int)readings[1];
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
                }

                return status;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
                return -1;
            }
        }

        /// <summary>
        /// This function is used to read the scope output channel(s).
        /// </summary>
        /// <param name="results">Scope measure results</param>
        /// <param name="readSize">How many number of data to get for each channel.</param>
        /// <param name="offset">Starting sample position.</param>  
        /// <param name="timeout_s">Max allowable time taken to execute this function.</param>  
        /// <returns>Read status.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetResult(out Dictionary<string, List<double>> results,
            int readSize, int offset = 0, double timeout_s = 10)
        {
            // Reads captured trigger samples for the selected channels. It checks the sample span,
            // then reads each channel's trigger lane and checks trigger modes and capture state,
            // waiting up to timeout_s. Next it reads the completed sample counts and checks them,
            // reads the sample arrays per hardware version group, and finally resets the trigger
            // lanes. The status is the OR of each group's status, and -1 means a non-SITE
            // exception was logged.
            results = new Dictionary<string, List<double>>();
            try
            {
                // The total sample span, readSize plus offset, must lie in 1 to 262144. For
                // example, readSize 1000 with offset 500 requests 1500 samples from the start of
                // the capture. RaiseTwoStrings reports the problem here, and execution only stops
                // if RaiseTwoStrings itself throws.
                if (((readSize + offset) <= 0) | ((readSize + offset) > 262144))
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.GetResultArray", string.Format(Teldetra.Resources.ErrorMessages.GetResultSampleSizeOutOfRange(),
                        readSize + offset, "", "sample", 1, "", 262143, ""));
                }
                // Checked apart from the span. For example, readSize 0 with offset 500 passes the
                // span check with a total of 500 but is reported here.
                if (readSize <= 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.GetResultArray", string.Format(Teldetra.Resources.ErrorMessages.GetResultSampleSizeOutOfRange(),
                        readSize, "", "read size", 1, "", 262143, ""));
                }

                //Declaration(s)****************************************************
                ArrayList arguments = new ArrayList();
                // The command receives the span, readSize + offset, not readSize alone.
                arguments.Add(readSize + offset);
                ArrayList readings = new ArrayList();
                //******************************************************************

                //Checks single or multichannel and also if multichannel is on its trigger lane value..
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.GetChannelTriggerLane),
                    arguments, ref readings,
                    false);

                // GetChannelTriggerLane returns three items: a map from channel name to trigger
                // lane, the list of cards that have a channel trigger lane, and, for each such
                // card, a list of gate numbers.
                Dictionary<string, string> channelTrigLane = (Dictionary<string, string>)readings[0];
                List<int> allCardWithChnnlTriggerLaneIE = (List<int>)readings[1];
                List<List<int>> allGateNosOfCardWithChannelTriggerLaneIE = (List<List<int>>)readings[2];
                DpsTriggerValidation.TriggerValidator.CheckTriggerModesDisabled(allCardWithChnnlTriggerLaneIE, allGateNosOfCardWithChannelTriggerLaneIE, channelTrigLane);

                // timeout_s is used only here, as the limit given to the busy check.
                DpsTriggerValidation.TriggerValidator.CheckTriggerCaptureBusy(allCardWithChnnlTriggerLaneIE,
                    allGateNosOfCardWithChannelTriggerLaneIE, channelTrigLane, timeout_s);

                // The trigger lane data read above becomes the argument list of the next command.
                arguments = new ArrayList();
                arguments.Add(allCardWithChnnlTriggerLaneIE);
                arguments.Add(allGateNosOfCardWithChannelTriggerLaneIE);
                arguments.Add(channelTrigLane);
                readings = new ArrayList();

                //Wait for trigger information...
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.GetTriggerLaneAllSample),
                    arguments, ref readings,
                    false);

                // Only element 0 of GetTriggerLaneAllSample's results is used, and it feeds both
                // the count check and the block lengths.
                List<List<int>> allGateNosOfCardWithChannelTriggerLaneComplete = (List<List<int>>)readings[0];

                //Validate trigger count prior to read information...
                DpsTriggerValidation.TriggerValidator.CheckSampleCountLimit(allCardWithChnnlTriggerLaneIE,
                    allGateNosOfCardWithChannelTriggerLaneIE, channelTrigLane, allGateNosOfCardWithChannelTriggerLaneComplete);

                // The completed counts, passed through MultiplyAll with the factor 8, become the
                // block lengths for the read below. The lane lists themselves are used as they
                // are.
                List<List<int>> blockLengths = Utilities.BitExtensions.MultiplyAll(allGateNosOfCardWithChannelTriggerLaneComplete, 8);

                //Declaration(s)********************************************************
                Dictionary<int, List<int>> handlesByVersion;
                Dictionary<int, List<List<int>>> channelsByVersion;
                //**********************************************************************

                //Group channels by card hardware version.
                HardwareVersionGrouping.HandleReorganizer.GroupByHardwareVersion(DpsCardContext.HandleList, DpsCardContext.ChannelNoList, out handlesByVersion, out channelsByVersion);

                //Group trigger lane channel pairs by card hardware version.
                Dictionary<int, List<List<int>>> lanesByVersion, blockLengthsByVersion;
                // Produces per-version groups that must line up index-for-index with
                // handlesByVersion, because both are read with the same k below.
                HardwareVersionGrouping.HandleReorganizer.GroupPairsByHardwareVersion(
                    DpsCardContext.HandleList,
                    allGateNosOfCardWithChannelTriggerLaneIE,
                    blockLengths,
                    out lanesByVersion,
                    out blockLengthsByVersion);

                //Get all trigger lane results..
                int status = 0;
                // Each group gets its own handles, lanes and block lengths, plus the full
                // channel-to-lane map, which is not split by version.
                for (int k = 0; k < handlesByVersion.Count; k++)
                {
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(k).Key);
                    arguments = new ArrayList();
                    // The argument order must be handles, lanes, channel map, block lengths, since
                    // the command receives them only by position.
                    arguments.Add(handlesByVersion.ElementAt(k).Value);
                    arguments.Add(lanesByVersion.ElementAt(k).Value);
                    arguments.Add(channelTrigLane);
                    arguments.Add(blockLengthsByVersion.ElementAt(k).Value);

                    readings = new ArrayList();

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        handlesByVersion.ElementAt(k).Value,
                        channelsByVersion.ElementAt(k).Value,
                        handlesByVersion.ElementAt(k).Value.Count,
                        (Smu.Commands.SmuCommand.GetTriggerResultArray),
                        arguments, ref readings,
                        false);

                    foreach (KeyValuePair<string, List<double>> kvP in (Dictionary<string, List<double>>)readings[0])
                    {
                        // As in the meter GetResult, a channel key repeated across groups makes
                        // Add throw, which ends in the -1 path.
                        results.Add(kvP.Key, kvP.Value);
                    }

                    // Statuses are OR-ed across groups, so any nonzero group status stays in the
                    // result.
                    status |= (int)readings[1];
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
                }

                //Reset trigger lane.
                arguments = new ArrayList();
                readings = new ArrayList();
                // Runs once, after every group has been read, over all cards in the context.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.TriggerReset),
                    arguments, ref readings,
                    false);

                return status;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
                return -1;
            }
        }

        /// <summary>
        /// Meter acquisition function.
        /// </summary>
        public DpsChannelMeter Meter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DpsChannelMeter();
            }
        }

        /// <summary>
        /// This function is used to reset all output channel(s).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // Resets the selected channels one hardware version group at a time, with the model
            // index set to that group's version for each dispatch.
            try
            {
                //Declaration(s)********************************************************
                Dictionary<int, List<int>> handlesByVersion;
                Dictionary<int, List<List<int>>> channelsByVersion;
                //**********************************************************************

                HardwareVersionGrouping.HandleReorganizer.GroupByHardwareVersion(DpsCardContext.HandleList, DpsCardContext.ChannelNoList, out handlesByVersion, out channelsByVersion);
                for (int k = 0; k < handlesByVersion.Count; k++)
                {
                    // As in SetVoltage, the group key sets the model index, and it is restored to
                    // -1 at the end of each iteration.
                    ChannelMeter.ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(k).Key);

                    //Declaration(s)****************************************************
                    ArrayList results = new ArrayList();
                    ArrayList arguments = new ArrayList();
                    //******************************************************************

                    BoardControl.FunctionDispatcher.DispatchFunction(
                        handlesByVersion.ElementAt(k).Value,
                        channelsByVersion.ElementAt(k).Value,
                        handlesByVersion.ElementAt(k).Value.Count,
                        (Smu.Commands.SmuCommand.Reset),
                        arguments, ref results,
                        true);

                    ChannelMeter.ChannelMeterState.SetCurrentIndex(-1);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }

        /// <summary>
        /// This function is used to get alarm status.
        /// </summary>
        /// <param name="status">Check all alarm status</param>
        /// <param name="channelAlarmStatus">Check channel based alarm status</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAlarmStatus(out int status, out Dictionary<string, int> channelAlarmStatus)
        {
            //Initialize out parameter set(s)
            status = 0;
            // The out values are set before any dispatch. After a logged failure, status can still
            // be 0 and the map holds whatever channels were added before the failure.
            channelAlarmStatus = new Dictionary<string, int>();

            //Declaration(s)****************************************************
            ArrayList arguments = new ArrayList();
            ArrayList results = new ArrayList();
            //******************************************************************

            try
            {
                // One dispatch over all cards returns five items: the overall status, then
                // per-channel maps for open sense, Kelvin sense, current clamp and
                // over-temperature.
                BoardControl.FunctionDispatcher.DispatchFunction(
                    DpsCardContext.HandleList,
                    DpsCardContext.ChannelNoList,
                    DpsCardContext.CardCount,
                    (Smu.Commands.SmuCommand.GetAlarmStatus),
                    arguments, ref results,
                    true);

                // Status is passed on as the dispatch returned it; the per-channel masks below are
                // built separately and do not change it.
                status = ((int)results[0]);
                Dictionary<string, int> openSense = (Dictionary<string, int>)results[1];
                Dictionary<string, int> kelvinSense = (Dictionary<string, int>)results[2];
                Dictionary<string, int> currentClamp = (Dictionary<string, int>)results[3];
                Dictionary<string, int> overTemperature = (Dictionary<string, int>)results[4];

                // Iterates over openSense's entries, so channels missing from openSense are
                // never reported, and a shorter sibling dictionary makes ElementAt throw.
                for (int k = 0; k < openSense.Count; k++)
                {
                    // Packs four alarm flags into one bit mask per channel: open sense is 1,
                    // Kelvin sense 2, current clamp 4, over-temperature 8. Only a flag value of
                    // exactly 1 sets its bit. For example, open sense plus current clamp gives
                    // 1 + 4 = 5. The four dictionaries are matched by position, not by key, so
                    // they must list the channels in the same order and with the same count as
                    // openSense.
                    int tempStatus = ((openSense.ElementAt(k).Value == 1) ? 1 : 0) +
                        ((kelvinSense.ElementAt(k).Value == 1) ? 2 : 0) +
                        ((currentClamp.ElementAt(k).Value == 1) ? 4 : 0) +
                        ((overTemperature.ElementAt(k).Value == 1) ? 8 : 0);
                    // The channel key comes from openSense, and Add throws if a key repeats, which
                    // leads to the logging catch.
                    channelAlarmStatus.Add(openSense.ElementAt(k).Key, tempStatus);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exp)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exp);
            }
        }
        #endregion
    }
}
