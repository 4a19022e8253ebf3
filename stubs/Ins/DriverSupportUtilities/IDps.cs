// Stand-in for the tester's plug-in interfaces (Ins.DriverSupportUtilities.IDps) through which it
// loads the driver as Dps8InitPI and Dps8PI.
using System.Collections.Generic;

namespace Ins.DriverSupportUtilities.IDps
{
    /// <summary>
    /// Declares the plug-in interfaces: card setup and teardown, and per-channel calls that take a
    /// channel-list string and return string-keyed dictionaries.
    /// </summary>
    public interface IDpsInitialize
    {
        void Init();
        void InitGtPhy();
        void Close();
    }

    public interface IDpsPI
    {
        void Connect(string channelList);
        void ConnectHighSense(string channelList);
        void Disconnect(string channelList);
        void SetCurrentClamp(string channelList, double currentClampHigh, double currentClampLow);
        void SetCurrentRange(string channelList, double current);
        void SetMode(string channelList, int mode);
        void SetVoltage(string channelList, double voltage);
        void SetGate(string channelList, int gateStatus);
        void GetResult(string channelList, out Dictionary<string, double> channelListData);
    }

    public interface IDpsPinsPI
    {
    }

    public interface IDpsBehaviorsPI
    {
        void GetConnect(string channelList, out Dictionary<string, int> outChannelConnect);
        void GetForceMode(string channelList, out Dictionary<string, int> outChannelForceMode);
        void GetGate(string channelList, out Dictionary<string, int> outChannelGateStatus);
        void GetVoltage(string channelList, out Dictionary<string, double> outChannelVoltage);
        void GetMeterMode(string channelList, out Dictionary<string, int> outChannelMeterMode);
        void GetCurrentRange(string channelList, out Dictionary<string, int> outChannelCurrentRange);
    }
}
