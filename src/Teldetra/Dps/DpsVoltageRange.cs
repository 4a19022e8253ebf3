using System;
using System.Collections;
using Ins.Models;
using Teldetra.Dps;
using Ins.ChannelParse;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;
using Supply.Rails;
using VoltageLimits;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that control the voltage range of DPS channels.
    /// </summary>
    public class DpsVoltageRange
    {
        /// <summary>
        /// Set the voltage range of DPS to N2V_P7V.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRangeMinus2VPlus7V()
        {
            // The range is sent to the hardware first; the software voltage limit is updated after
            // that.
            ApplyVoltageRange(SupplyRailSelect.N2V_P7V);
            string limitInfo;
            // Runs even if ApplyVoltageRange logged and swallowed an error, so the limit can
            // change while the hardware range stays as it was.
            VoltageRangeLimiter.SetLimit(new ArrayList { SupplyRailSelect.N2V_P7V }, SmuCommand.SetVoltageRange, out limitInfo);
        }

        /// <summary>
        /// Set the voltage range of DPS.
        /// </summary>
        /// <param name="rail">SupplyRailSelect.N2V_P7V</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ApplyVoltageRange(SupplyRailSelect rail)
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                parameter.Add(rail);
                FunctionDispatcher.DispatchFunction(Dps.DpsCardContext.HandleList, Dps.DpsCardContext.ChannelNoList, Dps.DpsCardContext.CardCount, SmuCommand.SetVoltageRange, parameter, ref respList, true);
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
    }
}
