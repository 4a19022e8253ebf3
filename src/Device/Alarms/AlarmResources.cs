namespace Device.Alarms
{
    internal static class AlarmResources
    {
        /// <summary>
        /// {0} failing channels, {1} check.
        /// </summary>
        internal static string GetAlarmInformation() { return "Channel {0} {1} alarm."; }
    }
}
