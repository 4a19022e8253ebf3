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
        private static int int_num = 0;

        /// <summary>
        /// 选中的Int通道
        /// </summary>
        private static List<int> SICAVInChannel = new List<int>();

        /// <summary>
        /// 默认给出的通道号
        /// </summary>
        private static List<int> SICInChannel = new List<int>();

        /// <summary>
        /// 通道号及命令字
        /// </summary>
        private static List<List<int>> cmd1_1 = 
            new List<List<int>>();

        /// <summary>
        /// 量程硬件配置项
        /// </summary>
        private static CalibrationChannel currentRange;

        /// <summary>
        /// Single measurement mode shared by every channel. ResolveMeterMode sets it from the first
        /// mode found.
        /// </summary>
        private static MeasureChannel CurrentIDAQCurMode;

        /// <summary>
        /// 配置参数后查询DPS回读值量程标识
        /// </summary>
        private static int WriteParamSentFlag;

        /// <summary>
        /// 设置交互通道号及命令字
        /// </summary>
        /// <param name="DPSAVInChannel_For_Receive"></param>
        /// <param name="DPSInChannel_For_Send"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(
            List<int> DPSAVInChannel_For_Receive, List<List<int>> DPSInChannel_For_Send)
        {
            // Stores the caller's lists by reference, not copies, so a later Reset clears the
            // caller's lists too. The group count is the number of inner lists in the send list.
            try
            {
                SICAVInChannel = DPSAVInChannel_For_Receive;
                cmd1_1 = DPSInChannel_For_Send;
                int_num = DPSInChannel_For_Send.Count();
            }
            catch { throw; }
        }

        /// <summary>
        /// 清空List
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Reset()
        {
            // Clears the stored lists in place before dropping them, which empties any list the
            // caller passed to Initialize. Getters return null after this until Initialize is
            // called again.
            if (SICAVInChannel != null)
            {
                SICAVInChannel.Clear();
                SICAVInChannel = null;
            }

            // Each inner list is cleared as well, so a caller still holding a row sees it empty.
            if (cmd1_1 != null && cmd1_1.Count > 0)
            {
                for (int i = 0; i < cmd1_1.Count; i++)
                {
                    if (cmd1_1[i] != null)
                    {
                        cmd1_1[i].Clear();
                    }
                }
                cmd1_1 = null;
            }
            else
            {
                cmd1_1 = null;
            }
            // The group count goes back to zero even when the lists were already null.
            int_num = 0;
        }

        /// <summary>
        /// 获取SIC通道号
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<int> GetHandles()
        {
            return SICAVInChannel;
        }


        /// <summary>
        /// 获取SIC通道&命令字
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<List<int>> GetMeterValues()
        {
            return cmd1_1;
        }
        /// <summary>
        /// 获取需上传的Int通道数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetGroupCount()
        {
            return int_num;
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
            return CurrentIDAQCurMode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetCurrentMode(MeasureChannel mode)
        {
            CurrentIDAQCurMode = mode;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetCurrentIndex()
        {
            return WriteParamSentFlag;
        }
        /// <summary>
        /// Index into the calibration tables used by SampleConverter, so it selects which table row
        /// every conversion reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCurrentIndex(int value)
        {
            WriteParamSentFlag = value;
        }
        /// <summary>
        /// The outer index of the value rows must match the handle list and the row of the send
        /// list, and the inner index must match the channel numbers in that row. Otherwise the
        /// lookups for the slot name and the channel throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ResolveMeterMode(List<List<int>> value)
        {
            // With no rows, nothing is logged and the current mode is left unchanged.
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
                    // Bit 3 clear means the channel's output is not enabled for metering. The
                    // channel is still classified by its low three bits below.
                    if ((value[i][j] & 0x08) == 0)
                    {
                        found = true;
                        unsetChannels.Add(channelIndex);
                    }
                    // The low three bits carry the mode, so a code of 0x0B gives mode 3.
                    var Max = value[i][j] & 0x07;
                    if (!Enum.IsDefined(typeof(MeasureChannel), Max))
                    {
                        found = true;
                        unknownChannels.Add(channelIndex);
                        unknownChannelValue.Add(Max);
                    }
                    else if (modes.Count > 0 && modes.ContainsKey((MeasureChannel)Max))
                    {
                        modes[(MeasureChannel)Max].Add(channelIndex);
                    }
                    else
                    {
                        modes.Add((MeasureChannel)Max, new List<string>() { channelIndex });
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

            // No channel had a defined mode, for example when every code was undefined.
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
                ErrorLog.ReportStringPair("Dps8.UpdateDPSChannelMeterMode", string.Format(ErrorMessages.NotSupportDiffMeterModeOnce(), string.Join(",", outputMessages)));
            }
            // When the modes differ, the first mode added is kept after logging, so channels are
            // not rejected.
            if (modes.Count > 0)
            {
                SetCurrentMode(modes.ElementAt(0).Key);
            }
        }
    }
}
