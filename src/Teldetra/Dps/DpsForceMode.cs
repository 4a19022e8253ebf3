using System;
using System.Collections;
using System.Collections.Generic;
using Ins.Models;
using Teldetra.Dps;
using Ins.ChannelParse;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using CommandCode;
using DpsStateChecks;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that set the mode of DPS channels.
    /// </summary>
    public class DpsForceMode
    {   
        /// <summary>
        /// Set the DPS channels to High Impedance mode.
        /// </summary>       
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HighImpedance()
        {
            ApplyForceMode(ForceMode.HighImpedance);
        }        

        /// <summary>
        /// Set the DPS channels to FVMI mode.
        /// </summary>             
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceVoltageMeasureCurrent()
        {
            ApplyForceMode(ForceMode.FVMI);
        }

        /// <summary>
        /// Set the DPS channels to FVMV mode.
        /// </summary>             
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForceVoltageMeasureVoltage()
        {
            ApplyForceMode(ForceMode.FVMV);
        }

        /// <summary>
        /// Set the mode of the DPS channels.
        /// </summary>
        /// <param name="mode">ForceMode.HighImpedance/FVMI/FVMV</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyForceMode(ForceMode mode)
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                parameter.Add(mode);

                // Before switching to high impedance, the current connection state is read so it
                // can be reported. The final flag is false for this query, unlike the set
                // commands.
                if (mode == ForceMode.HighImpedance)
                {
                    FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.GetConnected, parameter, ref respList, false);
                    // The first response element is expected to map channel names to connection
                    // state. A missing or differently typed element throws, and the handler below
                    // only logs it.
                    DpsStateChecker.ReportHighImpedance((Dictionary<string, int>)respList[0]); 
                }

                // The same parameter list, still holding the mode, is reused here, and respList is
                // overwritten by this call.
                FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.SetMode, parameter, ref respList, true);
            }
            catch (ErrorHandler.Models.SITEException ex)
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
