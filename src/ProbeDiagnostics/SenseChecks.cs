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
        /// Each public check passes its own label and register bit to the shared body. The polling
        /// variants and the single-read variants use different bits for the same label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOpenSenseDetailed(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo,
          int timeOutSecond = 20,
          bool calStat = true)
        {
            // Only this check passes calStat through, so it is the only one that can write
            // per-channel status back to the hardware.
            return CheckSenseUntilTimeout(stdfPath, "open sense", 12, out isThermalShutDown, out eachLineInfo, timeOutSecond, calStat);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckDgsSenseKelvinRange(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo,
          int timeOutSecond = 20)
        {
            return CheckSenseUntilTimeout(stdfPath, "DGS sense kelvin", 10, out isThermalShutDown, out eachLineInfo, timeOutSecond);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckCurrentClampRange(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo,
          int timeOutSecond = 20)
        {
            return CheckSenseUntilTimeout(stdfPath, "current clamp", 8, out isThermalShutDown, out eachLineInfo, timeOutSecond);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOverTemperatureRange(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo,
          int timeOutSecond = 20)             => CheckSenseUntilTimeout(stdfPath, "over temperature", 14, out isThermalShutDown, out eachLineInfo, timeOutSecond);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOpenSense(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo)
        {
            return CheckSenseOnce(stdfPath, "open sense", 13, out isThermalShutDown, out eachLineInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckDgsSenseKelvin(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo)
        {
            return CheckSenseOnce(stdfPath, "DGS sense kelvin", 11, out isThermalShutDown, out eachLineInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckCurrentClamp(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo)
        {
            return CheckSenseOnce(stdfPath, "current clamp", 9, out isThermalShutDown, out eachLineInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckOverTemperature(
          string stdfPath,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo)           => CheckSenseOnce(stdfPath, "over temperature", 15, out isThermalShutDown, out eachLineInfo);

        /// <summary>
        /// Shared body of the polling checks. The return value and isThermalShutDown are always
        /// equal. true means at least one channel never read 1 before the timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckSenseUntilTimeout(
          string stdfPath,
          string senseType,
          int hardBin,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo,
          int timeOutSecond,
          bool calStat = false)
        {
            // The result starts as a failure and is cleared only when every channel reads 1. A
            // timeout or an early exception therefore reports a failure.
            isThermalShutDown = true;
            // The outputs are assigned before the try block so that every exit path, including the
            // generic catch, returns defined out values.
            eachLineInfo = new Dictionary<string, int>();
            try
            {
                SiteTimer.TimerOut timerOut = new SiteTimer.TimerOut(timeOutSecond);
                List<List<int>> reEnableSuccess = new List<List<int>>();
                timerOut.Restart();
                do
                {
                    // Each pass reads bit hardBin of register 67 for every channel, grouped per
                    // outer index. A channel reading 1 passes and 0 fails. Polling ends as soon as
                    // every channel reads 1, or when the timer expires.
                    DpsChannelRegisters.DpsChannelRegister.ReadBitRangeValues(67U, hardBin, hardBin, out reEnableSuccess, Device.Peripherals.BoardDevice.AD5560, true);
                    // An empty read never counts as all ones, so an empty result keeps polling
                    // until the timeout and then reports a failure.
                    if (reEnableSuccess.AllValuesEqualTo(1))
                    {
                        isThermalShutDown = false;
                        break;
                    }
                }
                while (!timerOut.IsTimeOut());
                // The channel map and failure list are built from the last read only. When the
                // timer expires, they reflect the final state, not the first failure seen.
                List<List<int>> stdfStat1 = new List<List<int>>();
                List<List<int>> stdfStat0 = new List<List<int>>();
                List<string> stringList = new List<string>();
                // Failing channels map to 1 in eachLineInfo and passing channels to 0. This is the
                // inverse of the register value.
                for (int index1 = 0; index1 < reEnableSuccess.Count; ++index1)
                {
                    // The per-channel status lists are built only when calStat is set. They must
                    // keep the same outer and inner shape as reEnableSuccess, because the writes
                    // below index them by channel.
                    if (calStat)
                    {
                        stdfStat1.Add(new List<int>());
                        stdfStat0.Add(new List<int>());
                    }
                    for (int index2 = 0; index2 < reEnableSuccess[index1].Count; ++index2)
                    {
                        string str = MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2);
                        if (reEnableSuccess[index1][index2] == 0)
                        {
                            stringList.Add(MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2));
                            // Dictionary.Add throws on a repeated key. The generic catch would
                            // then log it and return a failure with a partly filled eachLineInfo.
                            eachLineInfo.Add(str, 1);
                        }
                        else
                            eachLineInfo.Add(str, 0);
                        if (calStat)
                        {
                            if (reEnableSuccess[index1][index2] == 0)
                            {
                                // stdfStat1 flags failing channels and stdfStat0 is its
                                // complement. For example, a reading of 0 gives 1 in stdfStat1 and
                                // 0 in stdfStat0.
                                stdfStat1[index1].Add(1);
                                stdfStat0[index1].Add(0);
                            }
                            else
                            {
                                stdfStat1[index1].Add(0);
                                stdfStat0[index1].Add(1);
                            }
                        }
                    }
                }
                if (isThermalShutDown)
                {
                    // Status is written back only when a failure was found and calStat is set. A
                    // passing run leaves the registers untouched.
                    if (calStat)
                    {
                        DpsChannelRegisters.DpsChannelRegister.WriteBitRangeValues(3U, 8, 8, stdfStat1, true, 0, Device.Peripherals.BoardDevice.AD5560, true);
                        RegisterBitAccess.RegisterBitCodec.WriteRegisterBits(1280U, 0, true, false, 0, stdfStat0);
                        RegisterBitAccess.RegisterBitCodec.WriteRegisterBits(1324U, 0, true, false, 0, stdfStat0);
                    }
                    // One alarm names all failing channels, comma-joined, together with the
                    // check's label. If no channel read 0 but the poll still timed out (for
                    // example, an empty read), the list is empty.
                    AlarmReporting.AlarmLog.RaiseAlarm(stdfPath, string.Format(Device.Alarms.AlarmResources.GetAlarmInformation(), string.Join(",", stringList), senseType));
                }
                return isThermalShutDown;
            }
            catch (SITEException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                return isThermalShutDown;
            }
        }

        /// <summary>
        /// Single-read form of the check. It reads once with no polling and never writes status
        /// back, but otherwise produces the same outputs and alarm.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckSenseOnce(
          string stdfPath,
          string senseType,
          int hardBin,
          out bool isThermalShutDown,
          out Dictionary<string, int> eachLineInfo)
        {
            isThermalShutDown = true;
            eachLineInfo = new Dictionary<string, int>();
            try
            {
                List<List<int>> reEnableSuccess = new List<List<int>>();
                DpsChannelRegisters.DpsChannelRegister.ReadBitRangeValues(67U, hardBin, hardBin, out reEnableSuccess, Device.Peripherals.BoardDevice.AD5560, true);
                // One read decides the result. A channel that has not settled yet is reported as
                // failing.
                if (reEnableSuccess.AllValuesEqualTo(1))
                    isThermalShutDown = false;
                List<string> stringList = new List<string>();
                for (int index1 = 0; index1 < reEnableSuccess.Count; ++index1)
                {
                    for (int index2 = 0; index2 < reEnableSuccess[index1].Count; ++index2)
                    {
                        string str = MeterAcquisition.MeterDataLoader.BuildChannelKey(index1, index2);
                        if (reEnableSuccess[index1][index2] == 0)
                        {
                            stringList.Add(str);
                            eachLineInfo.Add(str, 1);
                        }
                        else
                            eachLineInfo.Add(str, 0);
                    }
                }
                if (isThermalShutDown)
                {
                    AlarmReporting.AlarmLog.RaiseAlarm(stdfPath, string.Format(Device.Alarms.AlarmResources.GetAlarmInformation(), string.Join(",", stringList), senseType));
                }
                return isThermalShutDown;
            }
            catch (SITEException ex)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                return isThermalShutDown;
            }
        }
    }
}
