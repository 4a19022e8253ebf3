/*
 * Checks per-channel status bits read from register 67 of the AD5560 devices, one bit per sense
 * type, and raises an alarm naming the failing channels. Eight public methods each pick a sense
 * type and a bit number and hand off to one of two shared bodies. CheckSenseUntilTimeout polls
 * until every channel passes or a timer expires, and CheckSenseOnce reads once. Both fill
 * channelFlags with 1 for each failing channel and 0 for each passing one, and return the failure
 * flag. Only the polling body can write fail and pass flags back to registers, and only when
 * calStat is set.
 */
using ErrorHandler.Models;
using Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ProbeDiagnostics
{
    internal class SenseChecks   
    {
        /// <summary>
        /// The polling variants use bits 12, 10, 8 and 14 and the one-shot variants use bits 13,
        /// 11, 9 and 15. Only this method passes calStat, true by default, so only it can write
        /// flags back to registers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOpenSenseDetailed(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags,
          int timeOutSecond = 20,
          bool calStat = true)
        {
            return CheckSenseUntilTimeout(source, "open sense", 12, out isFailed, out channelFlags, timeOutSecond, calStat);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckDgsSenseKelvinRange(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags,
          int timeOutSecond = 20)
        {
            return CheckSenseUntilTimeout(source, "DGS sense kelvin", 10, out isFailed, out channelFlags, timeOutSecond);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckCurrentClampRange(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags,
          int timeOutSecond = 20)
        {
            return CheckSenseUntilTimeout(source, "current clamp", 8, out isFailed, out channelFlags, timeOutSecond);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOverTemperatureRange(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags,
          int timeOutSecond = 20)             => CheckSenseUntilTimeout(source, "over temperature", 14, out isFailed, out channelFlags, timeOutSecond);

        /// <summary>
        /// Reads the status once, with no timer and no register writes. A channel whose bit is not
        /// yet set at that read is reported as failing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOpenSense(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags)
        {
            return CheckSenseOnce(source, "open sense", 13, out isFailed, out channelFlags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckDgsSenseKelvin(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags)
        {
            return CheckSenseOnce(source, "DGS sense kelvin", 11, out isFailed, out channelFlags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckCurrentClamp(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags)
        {
            return CheckSenseOnce(source, "current clamp", 9, out isFailed, out channelFlags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOverTemperature(
          string source,
          out bool isFailed,
          out Dictionary<string, int> channelFlags)           => CheckSenseOnce(source, "over temperature", 15, out isFailed, out channelFlags);

        /// <summary>
        /// Shared body of the polling checks. The return value and isFailed are always
        /// equal. true means at least one channel never read 1 before the timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckSenseUntilTimeout(
          string source,
          string senseType,
          int statusBit,
          out bool isFailed,
          out Dictionary<string, int> channelFlags,
          int timeOutSecond,
          bool calStat = false)
        {
            // Starts as a failure, so an exception raised before a full pass is seen returns true.
            isFailed = true;
            channelFlags = new Dictionary<string, int>();
            try
            {
                SiteTimer.TimerOut timerOut = new SiteTimer.TimerOut(timeOutSecond);
                List<List<int>> statusBits = new List<List<int>>();
                timerOut.Restart();
                // The do-while reads at least once, even with a zero timeout.
                do
                {
                    // Each pass reads bit statusBit of register 67 for every channel, grouped per
                    // outer index. A channel reading 1 passes and 0 fails. Polling ends as soon as
                    // every channel reads 1, or when the timer expires.
                    DpsChannelRegisters.DpsChannelRegister.ReadBitRangeValues(67U, statusBit, statusBit, out statusBits, Device.Peripherals.BoardDevice.AD5560, true);
                    // An empty read never counts as a pass. Polling then runs until the timeout
                    // and reports a failure with an empty channelFlags.
                    if (statusBits.AllValuesEqualTo(1))
                    {
                        isFailed = false;
                        break;
                    }
                }
                while (!timerOut.IsTimeOut());
                List<List<int>> failFlags = new List<List<int>>();
                List<List<int>> passFlags = new List<List<int>>();
                List<string> failedChannels = new List<string>();
                // Failing channels map to 1 in channelFlags and passing channels to 0. This is the
                // inverse of the register value.
                for (int index1 = 0; index1 < statusBits.Count; ++index1)
                {
                    // The per-channel status lists are built only when calStat is set. They must
                    // keep the same outer and inner shape as statusBits, because the writes
                    // below index them by channel.
                    if (calStat)
                    {
                        failFlags.Add(new List<int>());
                        passFlags.Add(new List<int>());
                    }
                    for (int index2 = 0; index2 < statusBits[index1].Count; ++index2)
                    {
                        string channelKey = MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2);
                        if (statusBits[index1][index2] == 0)
                        {
                            failedChannels.Add(MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2));
                            // Dictionary.Add throws on a repeated key. The generic catch would
                            // then log it and return a failure with a partly filled channelFlags.
                            channelFlags.Add(channelKey, 1);
                        }
                        else
                            channelFlags.Add(channelKey, 0);
                        if (calStat)
                        {
                            if (statusBits[index1][index2] == 0)
                            {
                                // failFlags flags failing channels and passFlags is its
                                // complement. For example, a reading of 0 gives 1 in failFlags and
                                // 0 in passFlags.
                                failFlags[index1].Add(1);
                                passFlags[index1].Add(0);
                            }
                            else
                            {
                                failFlags[index1].Add(0);
                                passFlags[index1].Add(1);
                            }
                        }
                    }
                }
                // The register write-back and the alarm happen only when polling ended without a
                // full pass; on success the registers are left untouched.
                if (isFailed)
                {
                    if (calStat)
                    {
                        // Bit 8 of register 3 receives the fail flags, then registers 1280 and
                        // 1324 receive the pass flags. Each write is shaped like statusBits.
                        DpsChannelRegisters.DpsChannelRegister.WriteBitRangeValues(3U, 8, 8, failFlags, true, 0, Device.Peripherals.BoardDevice.AD5560, true);
                        RegisterBitAccess.RegisterBitCodec.WriteRegisterBits(1280U, 0, true, false, 0, passFlags);
                        RegisterBitAccess.RegisterBitCodec.WriteRegisterBits(1324U, 0, true, false, 0, passFlags);
                    }
                    // The alarm names every channel that read 0 on the last poll, joined by
                    // commas, together with the sense type text.
                    AlarmReporting.AlarmLog.RaiseAlarm(source, string.Format(Device.Alarms.AlarmResources.GetAlarmInformation(), string.Join(",", failedChannels), senseType));
                }
                return isFailed;
            }
            catch (SITEException ex)
            {
                // A SITEException passes to the caller. Other exceptions are logged, and the
                // method returns isFailed as it stood, which is false if a full pass had already
                // been seen.
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                return isFailed;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckSenseOnce(
          string source,
          string senseType,
          int statusBit,
          out bool isFailed,
          out Dictionary<string, int> channelFlags)
        {
            // Starts as a failure, so an error during the register read returns true.
            isFailed = true;
            channelFlags = new Dictionary<string, int>();
            try
            {
                List<List<int>> statusBits = new List<List<int>>();
                DpsChannelRegisters.DpsChannelRegister.ReadBitRangeValues(67U, statusBit, statusBit, out statusBits, Device.Peripherals.BoardDevice.AD5560, true);
                // This single read decides the result. An empty read fails, and unlike the polling
                // body, a failure writes no registers.
                if (statusBits.AllValuesEqualTo(1))
                    isFailed = false;
                List<string> failedChannels = new List<string>();
                for (int index1 = 0; index1 < statusBits.Count; ++index1)
                {
                    for (int index2 = 0; index2 < statusBits[index1].Count; ++index2)
                    {
                        string channelKey = MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2);
                        if (statusBits[index1][index2] == 0)
                        {
                            failedChannels.Add(channelKey);
                            channelFlags.Add(channelKey, 1);
                        }
                        else
                            channelFlags.Add(channelKey, 0);
                    }
                }
                if (isFailed)
                {
                    // The alarm lists the channels that read 0 in this one read, joined by commas,
                    // with the sense type text.
                    AlarmReporting.AlarmLog.RaiseAlarm(source, string.Format(Device.Alarms.AlarmResources.GetAlarmInformation(), string.Join(",", failedChannels), senseType));
                }
                return isFailed;
            }
            catch (SITEException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                return isFailed;
            }
        }
    }
}
