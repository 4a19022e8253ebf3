/*
 * Holds channel selection and measurement state in static fields. This state covers the handles
 * and per-handle channel lists stored by Initialize, the version index that SampleConverter uses
 * to pick calibration tables, the current range and the meter mode. Initialize keeps the caller's
 * list references rather than copies. Reset clears those same lists and drops them, so GetHandles
 * and GetMeterValues return null until Initialize runs again. ResolveMeterMode depends on those
 * lists. It reads one status code per channel, reports disabled, unknown or mixed modes through
 * ErrorLog, and stores one mode.
 */
using ChannelCalibration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ChannelConversion;
using ChannelMeter;
using Pin.Measurement;
using DpsCardInitialization;
using Diagnostics;
using Ins.Resources;

namespace ChannelMeter
{
    /// <summary>
    /// 保存选中的通道及测量模式
    /// </summary>
    class ChannelMeterState
    {
        /// <summary>
        /// 需上传的Int通道数
        /// </summary>
        private static int groupCount = 0;

        /// <summary>
        /// 选中的Int通道
        /// </summary>
        private static List<int> handles = new List<int>();

        /// <summary>
        /// 默认给出的通道号
        /// </summary>
        private static List<int> defaultChannels = new List<int>();

        /// <summary>
        /// 通道号及命令字
        /// </summary>
        private static List<List<int>> channelLists = 
            new List<List<int>>();

        /// <summary>
        /// 量程硬件配置项
        /// </summary>
        private static CalibrationChannel currentRange;

        /// <summary>
        /// Written only through SetCurrentMode, which ResolveMeterMode calls once it has found at
        /// least one valid mode.
        /// </summary>
        private static MeasureChannel currentMode;

        /// <summary>
        /// 配置参数后查询DPS回读值量程标识
        /// </summary>
        private static int modelIndex;

        /// <summary>
        /// 设置交互通道号及命令字
        /// </summary>
        /// <param name="handleList"></param>
        /// <param name="channelList"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(
            List<int> handleList, List<List<int>> channelList)
        {
            try
            {
                // These are assignments of references, so later changes the caller makes to these
                // lists show up here, and Reset clears the caller's lists.
                handles = handleList;
                channelLists = channelList;
                // handles is already replaced before Count runs, so a null channelList leaves
                // handles updated while the exception is rethrown.
                groupCount = channelList.Count();
            }
            catch { throw; }
        }

        /// <summary>
        /// 清空List
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Reset()
        {
            if (handles != null)
            {
                // Clearing before nulling also empties the list the caller passed to Initialize.
                handles.Clear();
                handles = null;
            }

            if (channelLists != null && channelLists.Count > 0)
            {
                for (int i = 0; i < channelLists.Count; i++)
                {
                    if (channelLists[i] != null)
                    {
                        // Each inner list is cleared in place, and null rows are skipped.
                        channelLists[i].Clear();
                    }
                }
                channelLists = null;
            }
            else
            {
                channelLists = null;
            }
            // After Reset, GetHandles and GetMeterValues return null, and ResolveMeterMode would
            // fail when indexing them until Initialize is called again.
            groupCount = 0;
        }

        /// <summary>
        /// 获取SIC通道号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<int> GetHandles()
        {
            return handles;
        }


        /// <summary>
        /// 获取SIC通道&命令字
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<List<int>> GetMeterValues()
        {
            return channelLists;
        }
        /// <summary>
        /// 获取需上传的Int通道数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetGroupCount()
        {
            return groupCount;
        }

        /// <summary>
        /// 获取当前量程
        /// </summary>
        /// <value>The current range.</value>
        public static CalibrationChannel CurrentRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return currentRange; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { currentRange = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MeasureChannel GetCurrentMode()
        {
            return currentMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCurrentMode(MeasureChannel mode)
        {
            currentMode = mode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCurrentIndex()
        {
            // This is 0 until SetCurrentIndex is called. It selects the row of every per-version
            // table used by SampleConverter.
            return modelIndex;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCurrentIndex(int value)
        {
            modelIndex = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResolveMeterMode(List<List<int>> value)
        {
            // An empty input returns before any report, and the current mode stays unchanged.
            if (value.Count == 0)
            {
                return;
            }
            bool found = false;
            var unsetChannels = new List<string>();
            var unknownChannels = new List<string>();
            var unknownChannelValue = new List<int>();
            Dictionary<MeasureChannel, List<string>> modes = new Dictionary<MeasureChannel, List<string>>();
            for (int i = 0; i < value.Count; i++)
            {
                for (int j = 0; j < value[i].Count; j++)
                {
                    // SIC0:9
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)GetHandles()[i]);
                    string channelIndex = string.Format("{0}:{1}", slotName, GetMeterValues()[i][j]);
                    // If bit 3 is clear, the channel is reported as disabled, but its low three
                    // bits are still classified as a mode below.
                    if ((value[i][j] & 0x08) == 0)
                    {
                        found = true;
                        unsetChannels.Add(channelIndex);
                    }
                    // Worked example: 0x0B has bit 3 set and mode 3, while 0x05 is flagged as
                    // disabled and carries mode 5.
                    var mode = value[i][j] & 0x07;
                    // Undefined modes are collected for the report and left out of the grouping,
                    // so they never become the current mode.
                    if (!Enum.IsDefined(typeof(MeasureChannel), mode))
                    {
                        found = true;
                        unknownChannels.Add(channelIndex);
                        unknownChannelValue.Add(mode);
                    }
                    else if (modes.Count > 0 && modes.ContainsKey((MeasureChannel)mode))
                    {
                        modes[(MeasureChannel)mode].Add(channelIndex);
                    }
                    else
                    {
                        modes.Add((MeasureChannel)mode, new List<string>() { channelIndex });
                    }
                }
            }

            if (found)
            {
                if (unsetChannels.Count > 0)
                {
                    ErrorLog.ReportStringPair("Dps8.UpdateDPSChannelMeterMode", string.Format(ErrorMessages.MeasureOutDisableWhenMeter(), string.Join(",", unsetChannels)));
                }
                if (unknownChannels.Count > 0)
                {
                    ErrorLog.ReportStringPair("Dps8.UpdateDPSChannelMeterMode", string.Format(ErrorMessages.MeterModeNotExist(), string.Join(",", unknownChannels), string.Join(",", unknownChannelValue)));
                }
            }

            // This is reached when every code had an undefined mode.
            if (modes.Count == 0)
            {
                ErrorLog.ReportStringPair("Dps8.UpdateDPSChannelMeterMode", string.Format(ErrorMessages.IsNullOrEmpty(), "Meter mode"));
            }
            else if (modes.Count > 1)
            {
                // 到了这里说明有通道的模式不一致，需要报上去
                List<string> outputMessages = new List<string>();
                foreach (var mode in modes)
                {
                    outputMessages.Add($"channel '{string.Join(",", mode.Value)}' meter mode is {mode.Key.ToString()}");
                }
                // Reports are only logged, and execution continues to pick a mode even when modes
                // differ.
                ErrorLog.ReportStringPair("Dps8.UpdateDPSChannelMeterMode", string.Format(ErrorMessages.NotSupportDiffMeterModeOnce(), string.Join(",", outputMessages)));
            }
            if (modes.Count > 0)
            {
                // With mixed modes, the mode set is whichever key the dictionary enumerates first.
                SetCurrentMode(modes.ElementAt(0).Key);
            }
        }
    }
}
