using System;
using System.Collections;
using Ins.Models;
using Teldetra.Dps;
using Ins.ChannelParse;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using GateControl;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that gate on/off the DPS channels. Turn OFF the channel means the channel will be not able to generate voltage or current signal.
    /// </summary>
    public class DpsGate
    {
        /// <summary>
        /// Turn on the Gate.
        /// </summary>        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void On()
        {
            ApplyGateState(GateState.ON);
        }  

        /// <summary>
        /// Turn off the Gate.
        /// </summary>         
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Off()
        {
            ApplyGateState(GateState.OFF);
        }  

        /// <summary>
        /// Set the Gate state.
        /// </summary>
        /// <param name="state">GateState.ON/OFF</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyGateState(GateState state)
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                parameter.Add(state);
                // Sent to all cards in the shared card context. Exceptions other than site errors
                // are logged and swallowed, so the caller cannot tell whether the gate changed.
                FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.SetGate, parameter, ref respList, true);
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
