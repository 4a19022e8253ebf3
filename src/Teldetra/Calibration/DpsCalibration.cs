/*
 * Sends fixed calibration and SMU switching commands to a set of DPS channels chosen by a
 * channel-list string. The static Channels method must run first. It parses the list into the
 * shared static objChannelListProperty and returns a fresh instance. Every instance method, and
 * the DpsInterCalResistor handed out by InterCalResistor, then dispatches one SmuCommand over the
 * handles, channel numbers and card count stored in that shared group. A SITEException passes
 * through to the caller, while any other exception is logged and swallowed.
 */
using System;
using System.Collections;
using System.Linq;
using Teldetra.ChannelParse;
using Ins.ChannelParse.ParameterCheck;
using Teldetra.Constants;
using Teldetra.Calibration;
using Teldetra.Models;
using Teldetra.Dps;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using DpsCardInitialization;
using CardValidation;

namespace Teldetra.Calibration
{
    /// <summary>
    /// This is a class that supply methods to calibration and self-test.
    /// </summary>
    public class DpsCalibration
    {
        /// <summary>
        /// Constructor for empty parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DpsCalibration()
        { }

        ///Define channel list property group for all DpsCalibration object instance methods.
        internal static ChannelListProperties<DpsCalibration> objChannelListProperty = new ChannelListProperties<DpsCalibration>();

        /// <summary>
        /// Pass the channel list to the DpsCalibration objects.
        /// </summary>
        /// <param name="channelList">"1"</param>
        /// <returns>The DpsCalibration objects collection, to access its instance methods.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsCalibration Channels(String channelList)
        {
            // SITEException is rethrown unchanged, but any other failure, in the resource check or
            // the parse, ends with a logged stack trace and a null return instead of an exception.
            try
            {
                // Starts empty and is handed by reference to ParseSingleChannels along with the
                // shared property group.
                String errorMessage = "";

                //call driver function before RTMD or IOControl execute
                CardChecker.CheckResourceParse();

                //parse the channel list for tester use
                Channel<DpsCalibration>.ParseSingleChannels(channelList, CardInitializer.Cards, ref objChannelListProperty, ref errorMessage);

                // The new instance holds no state of its own, because all instance methods read
                // the static objChannelListProperty. So whichever Channels call ran last decides
                // the channels that any DpsCalibration instance acts on.
                objChannelListProperty.ObjChannels = new DpsCalibration();
                // The instance is also stored in ObjChannels on the shared group, so the group and
                // the returned object refer to the same object.
                return objChannelListProperty.ObjChannels;
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                // A bare throw keeps the original stack trace of the SITEException.
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
                // Null here is the only sign to the caller that parsing failed, so chained calls
                // need a null check.
                return null;
            }
        }

        /// <summary>
        /// Quickly control the DpsInterCalResistor instance.
        /// </summary>
        public DpsInterCalResistor InterCalResistor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A new DpsInterCalResistor is built on each access. It stays valid after later
                // Channels calls because it also dispatches through
                // DpsCalibration.objChannelListProperty.
                return new DpsInterCalResistor();
            }
        }

        /// <summary>
        /// Turn on Sense for SMU.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SMUKelvinOn()
        {
            try
            {
                // Receives any responses through the ref argument of DispatchFunction.
                ArrayList respList = new ArrayList();
                // Left empty because the Kelvin-on command is sent with no arguments.
                ArrayList parameter = new ArrayList();
                // One call covers every handle and channel number collected by the last Channels
                // call, with CardCount giving how many cards take part.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.SMUKelvinOn, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                // After logging, the method returns normally, so apart from a SITEException the
                // caller cannot tell a failed dispatch from a successful one.
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Turn off Sense for SMU.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SMUKelvinOff()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // Same empty-parameter dispatch as SMUKelvinOn, sending SmuCommand.SMUKelvinOff.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.SMUKelvinOff, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                // As in the other methods, only SITEException reaches the caller and everything
                // else is logged.
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Connect SMU to channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConnectSMU()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // Sends SmuCommand.ConnectSMU with no arguments to every channel in the shared
                // group.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.ConnectSMU, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Disconnect SMU from channel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisconnectSMU()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // DisconnectSMU is the counterpart of ConnectSMU and uses the same handles and
                // channels, so it acts on whatever list was parsed last, not necessarily the one
                // used when connecting.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.DisconnectSMU, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Connect sys25 module.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConnectSysFS()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // The command sent is SmuCommand.CalConnect, with an empty parameter list.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.CalConnect, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Disconnect sys25 module.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DisconnectSysFS()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // Sends SmuCommand.CalDisconnect, the counterpart of CalConnect in ConnectSysFS.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.CalDisconnect, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Enable the system DGS GND local connection, some Dps cards could use
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LocalDGSGNDOn()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // Sends SmuCommand.GrdToDGSOn to all channels in the shared group.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.GrdToDGSOn, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Disable the system DGS GND local connection, some Dps cards could use
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LocalDGSGNDOff()
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                // Sends SmuCommand.GrdToDGSOff, reversing LocalDGSGNDOn for the same shared
                // channel group.
                FunctionDispatcher.DispatchFunction(objChannelListProperty.HandleList, objChannelListProperty.ChannelNoList, objChannelListProperty.CardCount, SmuCommand.GrdToDGSOff, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                // A logged failure here leaves the caller unaware of the failure, as in the other
                // methods.
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
