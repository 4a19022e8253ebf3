/*
 * Turns raw readback from the meter cards into per-channel dictionaries and converts raw ADC codes
 * into measured values. Rows in the input arrays are matched by group index to ChannelMeterState's
 * handles and meter-value lists, so inputs must keep that group and channel order. Each handle
 * resolves to a slot name, and the slot name plus a meter value gives the "slot:channel" key; the
 * mapping methods use "slot.channel" keys for hardware channels instead. PrepareChannelMapping
 * supplies chanMapping and slotChanList for ConvertRawSamples, which reads samples stored in
 * frames of eight, with the channel number as the offset inside each frame. Most methods let
 * SITEException propagate, log any other exception through ErrorLog, and then leave a partial
 * result or return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Diagnostics;
using VoltageConversion;
using Pin.Measurement;
using ChannelConversion;
using ChannelMeter;
using Device.GainTables;
using DpsCardInitialization;
using ErrorHandler.Models;
using HardwareAccess;

namespace MeterAcquisition
{
    /// <summary>
    /// Stateless helper class: every method reads group, handle and meter-value data from
    /// ChannelMeterState when it is called, so results follow whatever state is current at that
    /// moment.
    /// </summary>
    internal class MeterDataLoader
    {
        #region 合并通道、fenmu/shix接口

        /// <summary>
        /// 作用：读取各模块各通道的原始ADC数据（取低18位）
        /// 参数：data：各模块的读回数据；channelCount：每个通道读取的数据个数
        /// 返回值：chanDataDic::键 通道名（模块名:通道号） 值 原始数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadChannelRawData(int[][] data, int channelCount, out Dictionary<string, List<int>> chanDataDic)
        {
            // The dictionary exists before the try block, so a caller that gets false still holds
            // the entries added before the failure.
            chanDataDic = new Dictionary<string, List<int>>();
            try
            {
                // Group i in data must belong to handle i of ChannelMeterState; the loop bound
                // comes from the state, not from data.Length.
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    for (int j = 0; j < ChannelMeterState.GetMeterValues()[i].Count(); j++)
                    {
                        string parsedChanName = string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[i][j]);
                        List<int> values = new List<int>();
                        for (int k = 0; k < channelCount; k++)
                        {
                            // Sample k of a channel sits at channel + 8*k, and the mask keeps bits
                            // 17..0. For example, channel 3 with k = 2 reads data[i][19].
                            values.Add(data[i][ChannelMeterState.GetMeterValues()[i][j] + k * 8] & 0x03FFFF);
                        }
                        // Dictionary.Add throws on a repeated key, such as the same meter value
                        // listed twice in one group. The general catch below logs that error and
                        // returns false.
                        chanDataDic.Add(parsedChanName, values);
                    }
                }
                // true means every group and channel was read; false comes only from the logged
                // catch.
                return true;
            }
            catch (SITEException)
            {
                // SITEException passes through unchanged, so the caller receives it instead of a
                // false result.
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
                return false;
            }
        }

        /// <summary>
        /// 作用：将各模块各通道的寄存器值按通道名存入字典
        /// 参数：reg：各模块各通道的寄存器值
        /// 返回值：chanRegRemarks::键 通道名（模块名:通道号） 值 寄存器值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MapChannelValues(List<List<int>> reg, out Dictionary<string, int> chanRegRemarks)
        {
            // Unlike ReadChannelRawData, any failure here propagates to the caller, because the
            // catch below only rethrows.
            chanRegRemarks = new Dictionary<string, int>();
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    string moduleName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    for (int j = 0; j < ChannelMeterState.GetMeterValues()[i].Count(); j++)
                    {
                        string parsedChanName = string.Format("{0}:{1}", moduleName, ChannelMeterState.GetMeterValues()[i][j]);
                        // reg must have the same group and channel layout as ChannelMeterState's
                        // meter values, because position j in reg is paired with the j-th meter
                        // value.
                        chanRegRemarks.Add(parsedChanName, reg[i][j]);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 作用：将各通道的原始读回数据转换成测量结果
        /// 参数：adcReadbackDic：键 映射后的通道名 值 原始读回数据；chanMapping：通道名映射
        /// 返回值：chanResultDic::键 通道名（模块名:通道号） 值 计算后的结果
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertRawSamples(Dictionary<string, List<int>> adcReadbackDic, Dictionary<string, string> chanMapping, Dictionary<string, int> inited, List<List<int>> slotChanList, List<List<int>> dacOffsetList, List<int> hardwareVersions, out Dictionary<string, List<double>> chanResultDic)
        {
            // Failures other than SITEException are only logged, so the caller cannot tell a
            // partial dictionary from a complete one.
            chanResultDic = new Dictionary<string, List<double>>();
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    // Bit 3 of the hardware version selects entry 0 or 1 of SecondaryGains. For
                    // example, version 0x0C has bit 3 set and uses entry 1.
                    double adcRange = GainTables2.SecondaryGains[((hardwareVersions[i] >> 3) & 0x01)];

                    for (int j = 0; j < ChannelMeterState.GetMeterValues()[i].Count; j++)
                    {
                        string parsedChanName = string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[i][j]);
                        // adcReadbackDic is keyed by the mapped "slot.channel" name, so the
                        // "slot:channel" key is first translated through chanMapping from
                        // PrepareChannelMapping.
                        string chanName = chanMapping[parsedChanName];
                        List<double> values = new List<double>();
                        // The skip size is the gap between the dictionary value and the slot
                        // channel, counted in frames of 8. For example, 4 and 1 give (4 - 1) * 8 =
                        // 24.
                        int dacOffsetMultiplier = (inited[chanName] - slotChanList[i][j]) * 8;
                        // The loop bound is the number of whole 8-sample frames in the channel's
                        // readback.
                        for (int k = 0; k < adcReadbackDic[chanName].Count / 8; k++)
                        {
                            // The channel number is again the offset inside each frame.
                            int data = adcReadbackDic[chanName][ChannelMeterState.GetMeterValues()[i][j] + k * 8];
                            values.Add(MeterResult(data, dacOffsetList[i][j], adcRange));
                            if (dacOffsetMultiplier > 0)
                            {
                                // With inited = 4 and slot channel 1, k values where k % 4 == 0
                                // jump ahead. The frame at k = 0 is converted, 24 is added, and
                                // the loop's own increment makes the next k equal to 25.
                                if (k % inited[chanName] == slotChanList[i][j] - 1)
                                {
                                    k += dacOffsetMultiplier;
                                }
                            }
                        }
                        // The result is stored under the "slot:channel" name, not the mapped name
                        // used to look up the input.
                        chanResultDic.Add(parsedChanName, values);
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        #endregion

        /// <summary>
        /// 作用：按模块和映射后的通道号整理数据
        /// 返回值：chanDataDic::键 映射后的通道名（模块名.通道号） 值 数据列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectChannelLists(List<int> handleList, List<List<int>> slotChanList, int[][][] data, out Dictionary<string, List<int>> chanDataDic)
        {
            // Entries are keyed "slot.channel" with a dot, which matches the values of chanMapping
            // rather than its keys.
            chanDataDic = new Dictionary<string, List<int>>();
            try
            {
                // handleList supplies only the number of groups; slot names still come from
                // ChannelMeterState's handles at the same index.
                for (int i = 0; i < handleList.Count; i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    for (int j = 0; j < slotChanList[i].Count; j++)
                    {
                        string chanName = string.Format("{0}.{1}", slotName, slotChanList[i][j]);
                        // ToList copies the int array into a new list, so later changes to data do
                        // not reach the dictionary.
                        chanDataDic.Add(chanName, data[i][j].ToList());
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// 作用：按模块和映射后的通道号整理单个数据
        /// 返回值：chanDataDic::键 映射后的通道名（模块名.通道号） 值 数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CollectChannelIntegers(List<int> handleList, List<List<int>> slotChanList, List<List<int>> data, out Dictionary<string, int> chanDataDic)
        {
            // Same layout as CollectChannelLists, but each channel holds one integer, data[i][j],
            // instead of a list.
            chanDataDic = new Dictionary<string, int>();
            try
            {
                for (int i = 0; i < handleList.Count; i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    for (int j = 0; j < slotChanList[i].Count; j++)
                    {
                        string chanName = string.Format("{0}.{1}", slotName, slotChanList[i][j]);
                        // A repeated channel number in slotChanList[i] throws on Add. The
                        // exception is logged and the remaining channels are left out.
                        chanDataDic.Add(chanName, data[i][j]);
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Resolves the slot name of each group's handle and discards it. A lookup that throws
        /// anything other than SITEException is logged and ends the loop early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ScanChannelSlots(List<int> inited, List<int> hardwareVersions, List<List<int>> slotChanList, List<List<int>> dacOffsetList, List<List<int>> meterModeList)
        {
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// 读取ADC数据
        /// </summary>
        /// <param name="data">读回的原始数据</param>
        /// <param name="dacOffset">DAC偏置</param>
        /// <param name="adcRange">ADC量程</param>
        /// <returns>计算后的测量值</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double MeterResult(int data, int dacOffset, double adcRange)
        {
            // This value is returned when the mode is not handled or a non-SITE exception occurs,
            // so callers get a number rather than an exception in those cases.
            double value = 9.9e+37;
            try
            {
                // Bit fields of the readback word: bits 31..30 go to marker, 29..27 to range,
                // 26..24 to mode, and 17..0 to the ADC code. For example, 0x01000010 gives mode 1
                // and code 0x10.
                int marker = (data >> 30) & 0x3;
                int range = (data >> 27) & 0x7;
                int mode = (data >> 24) & 0x7;
                int adcData = data & 0x03FFFF;
                switch (mode)
                {
                    case 0x01:
                        // In mode 1, marker and range are passed as the gain and range arguments
                        // of ComputeCurrent, together with the channel's DAC offset.
                        value = SampleConverter.ComputeCurrent(adcData, dacOffset, marker, range, adcRange);
                        break;
                    case 0x02:
                        // Mode 2 needs only the ADC code and the range value; marker, range and
                        // dacOffset are ignored.
                        value = SampleConverter.DecodeRawValue((uint)adcData, adcRange);
                        break;
                    default:
                        // The "G" format prints the enum name when mode matches a MeasureChannel
                        // member, otherwise the plain number. The logged call does not throw, so
                        // the initial value is returned.
                        ErrorLog.ReportStringPair(MethodBase.GetCurrentMethod().Name, string.Format("Meter mode '{0:G}' don't support in the trigger mode.", (MeasureChannel)mode));
                        break;
                }
                return value;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
                return value;
            }
        }

        /// <summary>
        /// 计算band方式的通道读回值 
        ///chanResultDicWithBand[i]对应第i个band计算后的结果。
        ///每个band的结果都采用字典存储。字符串为通道名，
        ///列表为该通道计算后的数据。
        /// </summary>
        /// <param name="bandLoop">band个数</param>
        /// <param name="acquireEntryCount">每个通道的测量数据个数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReadAllSampleSets(int bandLoop, int acquireEntryCount, List<List<int>> dacOffsetList, int[][] data, List<int> hardwareVersions, out Dictionary<int, Dictionary<string, List<double>>> chanResultDicWithBand)
        {
            // One inner dictionary is added per band before its channels are filled, so after a
            // logged failure the outer dictionary can hold a partly filled band.
            chanResultDicWithBand = new Dictionary<int, Dictionary<string, List<double>>>();
            try
            {
                for (int i = 0; i < bandLoop; i++)
                {
                    chanResultDicWithBand.Add(i, new Dictionary<string, List<double>>());
                    for (int j = 0; j < ChannelMeterState.GetGroupCount(); j++)
                    {
                        string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[j]);
                        // The range value depends only on the group, so it is computed once per
                        // group rather than once per sample.
                        double adcRange = GainTables2.SecondaryGains[((hardwareVersions[j] >> 3) & 0x01)];
                        for (int k = 0; k < ChannelMeterState.GetMeterValues()[j].Count(); k++)
                        {
                            string parsedChanName = string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[j][k]);
                            List<double> values = new List<double>();
                            // Worked index: with acquireEntryCount = 4, band 1, l = 2 and channel
                            // 3, the sample is read from 3 + (1*4 + 2)*8 = 51.
                            for (int l = 0; l < acquireEntryCount; l++)
                            {
                                // Band i holds its acquireEntryCount frames of 8 samples after
                                // those of the bands before it.
                                int dataValue = data[j][ChannelMeterState.GetMeterValues()[j][k] + (i * acquireEntryCount + l) * 8];
                                values.Add(MeterResult(dataValue, dacOffsetList[j][k], adcRange));
                            }
                            chanResultDicWithBand[i].Add(parsedChanName, values);
                        }
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// 函数功能：将各模块各通道的数据按通道名存入字典
        /// </summary>
        /// <param name="chanBandData">各模块各通道的数据</param>
        /// <param name="chanDataDC">键 通道名（模块名:通道号） 值 该通道的数据</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MapChannelData<T>(List<List<T>> chanBandData, out Dictionary<string, T> chanDataDC)
        {
            // Generic form of MapChannelValues, except that non-SITE failures are logged and
            // reported as false instead of being rethrown.
            chanDataDC = new Dictionary<string, T>();
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    for (int j = 0; j < ChannelMeterState.GetMeterValues()[i].Count(); j++)
                    {
                        string parsedChanName = string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[i][j]);
                        // chanBandData must follow ChannelMeterState's group and channel order; a
                        // shorter inner list throws and returns false after logging.
                        chanDataDC.Add(parsedChanName, chanBandData[i][j]);
                    }
                }
                return true;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
                return false;
            }
        }

        /// <summary>
        /// 函数功能：将读回数据按测量模式（物理量类型）计算，支持电压和电流
        /// </summary>
        /// <param name="chanData">通道-读回数据的字典类型::键 通道名 值 读回数据</param>
        /// <param name="meterMode">测量模式</param>
        /// <param name="channelResultDic">通道-读回数据的字典类型::键 通道名 值各通道计算后的结果</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertRawToMeasurements(Dictionary<string, List<int>> chanData, MeasureChannel meterMode, out Dictionary<string, List<double>> channelResultDic, Dictionary<string, int> dacOffset = null, Dictionary<string, int> gainBits = null, Dictionary<string, int> currentRange = null)
        {
            // There is no try block, so any exception here goes straight to the caller.
            channelResultDic = new Dictionary<string, List<double>>();
            foreach (KeyValuePair<string, List<int>> chanValue in chanData)
            {
                List<double> values = new List<double>();
                string parsedChanName = chanValue.Key;
                // The slot name is the text before the first ':' in the key, so keys must use the
                // "slot:channel" form.
                string slotName = parsedChanName.Split(new char[] { ':' })[0];
                // The range value is taken from the card's hardware ID looked up by slot name,
                // with the same bit-3 selection used elsewhere in the class.
                double adcRangeValue = GainTables2.SecondaryGains[(CardInitializer.Cards.GetHardwareIDBySlotName(slotName) >> 3) & 0x01];
                foreach (int chanRawData in chanValue.Value)
                {
                    // Modes other than Voltage and Current add nothing, so such channels end up
                    // with an empty list.
                    if (meterMode == MeasureChannel.Voltage)
                    {
                        values.Add(SampleConverter.DecodeRawValue((uint)chanRawData, adcRangeValue));
                    }
                    else if (meterMode == MeasureChannel.Current)
                    {
                        // Current mode needs dacOffset, gainBits and currentRange, each holding
                        // every channel key; a null dictionary or a missing key throws to the
                        // caller.
                        values.Add(SampleConverter.ComputeCurrent(chanRawData, dacOffset[parsedChanName], gainBits[parsedChanName], currentRange[parsedChanName], adcRangeValue));
                    }
                }
                channelResultDic.Add(chanValue.Key, values);
            }
        }

        /// <summary>
        /// 函数功能：将单个读回数据按测量模式（物理量类型）计算
        /// 测量值单位：电压/电流，TSENSE为传感器温度
        /// </summary>
        /// <param name="chanData">通道-读回数据的字典类型::键 通道名 值 读回数据</param>
        /// <param name="meterMode">测量模式</param>
        /// <param name="chanResultDic">通道-读回数据的字典类型::键 通道名 值各通道计算后的结果</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ConvertSingleResults(Dictionary<string, int> chanData, MeasureChannel meterMode, out Dictionary<string, double> chanResultDic, Dictionary<string, int> dacOffset = null, Dictionary<string, int> gainBits = null, Dictionary<string, int> currentRange = null)
        {
            // Single-value version of ConvertRawToMeasurements with more modes. It also has no try
            // block.
            chanResultDic = new Dictionary<string, double>();
            foreach (KeyValuePair<string, int> chanValue in chanData)
            {
                string parsedChanName = chanValue.Key;
                int chanRawData = chanValue.Value;
                string slotName = parsedChanName.Split(new char[] { ':' })[0];
                double adcRangeValue = GainTables2.SecondaryGains[(CardInitializer.Cards.GetHardwareIDBySlotName(slotName) >> 3) & 0x01];
                switch (meterMode)
                {
                    case MeasureChannel.Current:
                        // Like the list version, Current mode requires all three optional
                        // dictionaries to contain this channel.
                        chanResultDic.Add(parsedChanName, SampleConverter.ComputeCurrent(chanRawData, dacOffset[parsedChanName], gainBits[parsedChanName], currentRange[parsedChanName], adcRangeValue));
                        break;
                    case MeasureChannel.TSENSE:
                        chanResultDic.Add(parsedChanName, SampleConverter.ConvertToTemperature((uint)chanRawData, adcRangeValue));
                        break;
                    case MeasureChannel.Voltage:
                    case MeasureChannel.KSENSE:
                    case MeasureChannel.DUTGNDSENSE:
                    case MeasureChannel.DIAGA:
                    case MeasureChannel.DIAGB:
                        // Voltage, the sense inputs and both DIAG modes all use the same raw-code
                        // decoding.
                        chanResultDic.Add(parsedChanName, SampleConverter.DecodeRawValue((uint)chanRawData, adcRangeValue));
                        break;
                    case MeasureChannel.HIGHZ:
                        // HIGHZ stores the same value MeterResult returns on failure, and the raw
                        // code is not used.
                        chanResultDic.Add(parsedChanName, 9.9e+37);
                        break;
                    default:
                        // An unsupported mode only logs, so the channel gets no entry in
                        // chanResultDic.
                        ErrorLog.ReportStringPair("Dps8.GetChannelNameSingleResult", string.Format(string.Format("The meter mode {0} doesn't support formula.", meterMode)));
                        break;
                }
            }
        }

        /// <summary>
        /// 函数功能：由两组码值之差计算各通道电压
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ComputeFormulaResults(Dictionary<string, int> chanData, out Dictionary<string, double> chanResultDic, Dictionary<string, int> offsetData)
        {
            chanResultDic = new Dictionary<string, double>();
            try
            {
                foreach (KeyValuePair<string, int> chanValue in chanData)
                {
                    // offsetData must contain every key in chanData. A missing key is logged
                    // and stops filling, which leaves a partial result.
                    chanResultDic.Add(chanValue.Key, VoltageCodeConverter.CodeDifferenceToVoltage(chanValue.Value, offsetData[chanValue.Key]));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// 函数功能：将三组标志位合并为一个值（bit2/bit1/bit0）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PackChannelFlags(Dictionary<string, int> flagBit1, Dictionary<string, int> flagBit0, Dictionary<string, int> flagBit2, out Dictionary<string, int> chanFlags)
        {
            // Only keys present in flagBit1 are packed; extra keys in the other two dictionaries
            // are ignored.
            chanFlags = new Dictionary<string, int>();
            try
            {
                foreach (KeyValuePair<string, int> chanValue in flagBit1)
                {
                    // Only bit 0 of each input is used: flagBit2 goes to bit 2, flagBit1 to bit 1
                    // and flagBit0 to bit 0. For example, 1, 0 and 1 give 0b101 = 5.
                    chanFlags.Add(chanValue.Key, ((flagBit2[chanValue.Key] & 0x01) << 2) | ((chanValue.Value & 0x01) << 1) | (flagBit0[chanValue.Key] & 0x01));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// 函数功能：按增益将各通道的原始码值换算成电压
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ComputeScaledValues(Dictionary<string, int> chanData, Dictionary<string, int> gainBitsDic, Dictionary<string, int> currentRangeDic, out Dictionary<string, double> chanResultDic)
        {
            chanResultDic = new Dictionary<string, double>();
            foreach (KeyValuePair<string, int> chanValue in chanData)
            {
                string chanName = chanValue.Key;
                // A key missing from gainBitsDic or currentRangeDic throws to the caller, because
                // there is no catch here.
                chanResultDic.Add(chanValue.Key, VoltageCodeConverter.RawCodeToVoltageWithGain(chanValue.Value, currentRangeDic[chanName], gainBitsDic[chanName]));
            }
        }

        /// <summary>
        /// 函数功能：生成通道名（模块名:通道号）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildChannelKey(int groupIndex, int chanIndex)
        {
            // Builds the same "slot:channel" key that the dictionary methods build inline.
            try
            {
                string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[groupIndex]);
                return string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[groupIndex][chanIndex]);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorLog.ReportStackTrace(e);
                // If the index is out of range or the lookup throws a non-SITE exception, the
                // error is logged and an empty string is returned instead of an exception.
                return "";
            }
        }

        #region 初始化通道及该模块下acquire entry测量次数

        /// <summary>
        /// 匹配通道与硬件通道得到通道映射、模块句柄和各模块使用的通道号
        /// 通道用途为0~7时直接映射到对应通道；否则在acquireEntryCount大于0时映射到通道8，
        /// 并配置该模块的测量次数寄存器。
        /// </summary>
        /// <param name="allChanMeterUsage">各模块各通道的用途</param>
        /// <param name="acquireEntryCount">acquire entry测量次数</param>
        /// <param name="chanMapping">键 通道名（模块名:通道号） 值 映射后的通道名（模块名.通道号）</param>
        /// <param name="inited">各模块句柄</param>
        /// <param name="slotChanList">各模块使用的通道号</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void PrepareChannelMapping(List<List<int>> allChanMeterUsage, int acquireEntryCount, out Dictionary<string, string> chanMapping, out List<int> handles, out List<List<int>> slotChanList)
        {
            // All three outputs exist before the try block, so after a logged failure they hold
            // the groups processed up to that point.
            chanMapping = new Dictionary<string, string>();
            handles = new List<int>();
            slotChanList = new List<List<int>>();
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i]);
                    // handles holds the card handle, and ConvertRawSamples later uses the same
                    // list element as a slot count in its skip arithmetic.
                    handles.Add(ChannelMeterState.GetHandles()[i]);//赋为模块句柄
                    // slotChanList[i] is created for every group, even one with no mapped
                    // channels, so its indexes stay in line with the group indexes.
                    slotChanList.Add(new List<int>());
                    // Set when at least one channel in this group uses the shared channel. It
                    // controls the group-level register writes after the channel loop.
                    bool chanSetFlag = false;//判断变量
                    for (int j = 0; j < ChannelMeterState.GetMeterValues()[i].Count(); j++)
                    {
                        int chanVal = ChannelMeterState.GetMeterValues()[i][j];
                        string parsedChanName = string.Format("{0}:{1}", slotName, ChannelMeterState.GetMeterValues()[i][j]);
                        // Usages 0..7 are mapped one-to-one. For example, usage 5 on slot S gives
                        // "S.5" and adds 5 to slotChanList.
                        if (allChanMeterUsage[i][j] >= 0 && allChanMeterUsage[i][j] <= 7)
                        {
                            string chanName = string.Format("{0}.{1}", slotName, allChanMeterUsage[i][j]);
                            chanMapping.Add(parsedChanName, chanName);
                            slotChanList[i].Add(allChanMeterUsage[i][j]);
                        }
                        else if (acquireEntryCount > 0)
                        {
                            int sharedChannel = 8;
                            string chanName = string.Format("{0}.{1}", slotName, sharedChannel);
                            chanMapping.Add(parsedChanName, chanName);
                            slotChanList[i].Add(sharedChannel);
                            // These registers are addressed by the meter value, in steps of 4
                            // bytes. For example, chanVal 2 writes the count to 0x928 and the
                            // shared channel number to 0x908.
                            RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x920 + 4 * chanVal, acquireEntryCount);
                            RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x900 + 4 * chanVal, sharedChannel);
                            chanSetFlag = true;
                        }
                    }
                    // Several channels routed to channel 8, or sharing a usage, collapse to one
                    // entry. For example, [1, 8, 8] becomes [1, 8], with first-seen order kept.
                    slotChanList[i] = slotChanList[i].Distinct().ToList();
                    if (chanSetFlag)
                    {
                        // These group-level writes run once per group, after all of its
                        // per-channel registers are set.
                        RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x658, acquireEntryCount);
                        // Register 0x600 is read first so that setting bit 8 keeps its other bits
                        // unchanged.
                        RegisterAccessor.ReadRegister(ChannelMeterState.GetHandles()[i], 0x600, out int value);
                        RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x600, value | (0B01 << 8));
                        RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x608, 0x100);
                        RegisterAccessor.WriteRegister(ChannelMeterState.GetHandles()[i], 0x680, 0x01);
                    }
                }
            }
            catch (SITEException)
            {
                // A SITEException here leaves some registers already written for the groups
                // handled before it.
                throw;
            }
            catch (Exception e)
            {
                // Non-SITE failures, such as a repeated channel key in chanMapping, are logged,
                // and the remaining groups are neither mapped nor configured.
                ErrorLog.ReportStackTrace(e);
            }
        }

        #endregion
    }
}
