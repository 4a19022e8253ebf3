/*
 * Maps DPS interface calls onto channel groups named by a channel-list string. Commands that
 * change state resolve the group through Dps.Dps.Channels. Queries resolve it through
 * DpsBehaviors.DpsBehaviors.Channels and return dictionaries keyed by string. Integer mode and
 * gate codes are translated into method calls, and an unknown code is only logged and triggers no
 * channel call.
 */
using ErrorHandler.Models;
using Teldetra.Dps;
using Teldetra.DpsBehaviors;
using Ins.DriverSupportUtilities.IDps;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace Teldetra
{
	public class Dps8PI : IDpsPI, IDpsPinsPI, IDpsBehaviorsPI
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Connect(string channelList)
		{
			// Connect is called with false; high-sense connection is the separate ConnectHighSense
			// call below.
			Dps.Dps.Channels(channelList).Connect(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ConnectHighSense(string channelList)
		{
			Dps.Dps.Channels(channelList).ConnectHighSense();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Disconnect(string channelList)
		{
			Dps.Dps.Channels(channelList).Disconnect();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetCurrentClamp(string channelList, double currentClampHigh, double currentClampLow)
		{
			Dps.Dps.Channels(channelList).SetCurrentClamp(currentClampHigh, currentClampLow);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetCurrentRange(string channelList, double current)
		{
			// The range is set by passing the current value to _Auto rather than by a range code.
			Dps.Dps.Channels(channelList).CurrentRange._Auto(current);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetMode(string channelList, int mode)
		{
			// Code 0 forces voltage and measures current, 1 forces voltage and measures voltage,
			// and 2 sets high impedance. Any other code is logged and makes no call on the
			// channels.
			switch (mode)
			{
				case 0:
					Dps.Dps.Channels(channelList).Mode.ForceVoltageMeasureCurrent();
					return;
				case 1:
					Dps.Dps.Channels(channelList).Mode.ForceVoltageMeasureVoltage();
					return;
				case 2:
					Dps.Dps.Channels(channelList).Mode.HighImpedance();
					return;
				default:
					Diagnostics.ErrorLog.ReportStringPair("Dps8.SetMode", string.Format(Resources.ErrorMessages.ModeNotExist(), mode));
					return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetVoltage(string channelList, double voltage)
		{
			Dps.Dps.Channels(channelList).SetVoltage(voltage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetResult(string channelList, out Dictionary<string, double> channelListData)
		{
			// Unlike the other getters, this one reads through Dps.Dps rather than DpsBehaviors
			// and returns double values.
			Dps.Dps.Channels(channelList).GetResult(out channelListData);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetGate(string channelList, int gateStatus)
		{
			// Code 0 turns the gate off and 1 turns it on; any other code is only logged.
			switch (gateStatus)
			{
				case 0:
					Dps.Dps.Channels(channelList).Gate.Off();
					return;
				case 1:
					Dps.Dps.Channels(channelList).Gate.On();
					return;
				default:
					Diagnostics.ErrorLog.ReportStringPair("Dps8.SetGate", "Gate code " + gateStatus + " don't support. Refer to support gate status and gate code relative : 0 - Gate.Off, 1 - Gate.On");
					return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetConnect(string channelList, out Dictionary<string, int> outChannelConnect)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetConnected(out outChannelConnect);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetForceMode(string channelList, out Dictionary<string, int> outChannelForceMode)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetForceMode(out outChannelForceMode);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetGate(string channelList, out Dictionary<string, int> outChannelGateStatus)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetGate(out outChannelGateStatus);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetVoltage(string channelList, out Dictionary<string, double> outChannelVoltage)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetVoltage(out outChannelVoltage);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetMeterMode(string channelList, out Dictionary<string, int> outChannelMeterMode)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetMeterMode(out outChannelMeterMode);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GetCurrentRange(string channelList, out Dictionary<string, int> outChannelCurrentRange)
		{
			DpsBehaviors.DpsBehaviors.Channels(channelList).GetCurrentRange(out outChannelCurrentRange);
		}
	}
}
