/*
 * Converts between packed integer sample codes and physical values: it builds offset and current
 * codes to send out, and decodes returned samples into voltages, currents, temperatures and
 * bit-field readings. Every method is static and keeps no state of its own. The version-dependent
 * tables (DAC LSB, sense resistors, reference) are indexed by ChannelMeterState.GetCurrentIndex(),
 * so that index must be set before conversion. The list methods walk nested lists row by row,
 * return an output of the same shape, and return 0. DecodeRawValue is the shared 18-bit signed
 * decoder behind ComputeCurrent, ConvertToTemperature and ConvertToTemperatures, while
 * ConvertSignedSamples repeats its formula inline.
 */
using ChannelCalibration;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ChannelMeter;
using Instrument.Calibration;
using Device.GainTables;
using Utilities;

namespace ChannelConversion
{
    /// <summary>
    /// 添加int类型通道解析
    /// </summary>
    class SampleConverter
    {
        /// <summary>
        /// 将int类型组包后数值转换为电流
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ApplyOffsets(double voltage, List<List<int>> offsetCodes, out List<List<int>> codes)
        {
            // The output mirrors offsetCodes, with one row per input row and one code per entry,
            // so an empty input gives an empty list.
            codes = new List<List<int>>();
            for (int i = 0; i < offsetCodes.Count; i++)
            {
                codes.Add(new List<int>());
                for (int j = 0; j < offsetCodes[i].Count; j++)
                {
                    // Adds an offset of voltage divided by the LSB of the current index to each
                    // count. For example, voltage 0.5 with an LSB of 0.0001 adds 5000 counts.
                    codes[i].Add((int)Math.Round((voltage / CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]
                        + offsetCodes[i][j])));
                }
            }
            // The return value is always 0, so callers can only read the result through codes.
            return 0;
        }

        /// <summary>
        /// 量程字典
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetRangeScale(CalibrationChannel range)
        {
            // The enum's numeric value is used directly as a position in the current version's
            // sense-resistor row, so it must fall inside that row.
            return CalibrationTables.SenseResistorsByVersion[ChannelMeterState.GetCurrentIndex()][(int)range];
        }

        /// <summary>
        /// 采样反推数值到电流
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int LookupValues(List<List<int>> rangeCodes,
            out List<List<double>> senseResistors)
        {
            senseResistors = new List<List<double>>();

            for (int i = 0; i < rangeCodes.Count; i++)
            {
                senseResistors.Add(new List<double>());
                for (int j = 0; j < rangeCodes[i].Count; j++)
                {
                    double senseResistor = 0.0;
                    int rangeCode = rangeCodes[i][j];

                    // The raw code is used as a position in the same row that GetRangeScale reads,
                    // so every code must be within that row's bounds.
                    senseResistor = CalibrationTables.SenseResistorsByVersion
                        [ChannelMeterState.GetCurrentIndex()]
                        [rangeCode];
                    senseResistors[i].Add(senseResistor);
                }
            }
            return 0;
        }

        /// <summary>
        /// 采样反推到二进制
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int EncodeSamples(double current,
            List<List<double>> senseResistors,
            List<List<int>> offsetCodes,
            List<List<int>> gainBits,
            out List<List<int>> codes)
        {
            codes = new List<List<int>>();

            // The loop bounds come from senseResistors, so gainBits needs at least as many rows,
            // and as many entries in each row.
            for (int i = 0; i < senseResistors.Count; i++)
            {
                codes.Add(new List<int>());
                for (int j = 0; j < senseResistors[i].Count; j++)
                {
                    // The gain bits select the measure gain. The code is centred at 32768, so a
                    // product of zero encodes as 32768.
                    double measureGain = CalibrationTables.MeasureCurrentGainByGainBits[gainBits[i][j]];
                    // Worked example: if current times resistor times gain divided by the LSB is
                    // 100, the code is 32868, and -100 gives 32668. Math.Round sends halves to the
                    // even neighbour, so 100.5 also gives 32868.
                    int value = (int)Math.Round( current * senseResistors[i][j] * measureGain /
                                                CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()] + 32768);
                    codes[i].Add(value);
                }
            }
            return 0;
        }

        /// <summary>
        /// 组包后数值变为有符号的
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double DecodeRawValue(uint value ,  double range)
        {
            // Only the low 18 bits are kept, and any higher bits of the packed word are dropped
            // before the sign test.
            value = value & 0x3FFFF;
            // Codes from 2^17 upward are negative in two's complement. For example, 0x3FFFF
            // becomes -1 and 0x1FFFF stays 131071.
            long signedCode = value >= Math.Pow(2,17) 
                ? -(long)(Math.Pow(2, 18) - value) 
                : value;
            // 327680 equals 131072 × 2.5, so code -131072 gives exactly -range, and the largest
            // positive code 131071 gives just under +range.
            double res = signedCode * 2.5 * range / 327680;                          
            return res;
        }

        /// <summary>
        /// 组包读取RTV实际值
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ConvertSignedSamples(List<List<int>> samples,
            List<int> rangeBytes,
            out List<List<double>> voltages)
        {
            voltages = new List<List<double>>();

            for (int i = 0; i < samples.Count; i++)
            {
                voltages.Add(new List<double>());
                // The shift is applied before the mask, so bit 3 of the row's range byte selects
                // index 0 or 1. For example, 0x08 selects 1 and 0x07 selects 0. rangeBytes needs
                // an entry for every row.
                double range = GainTables2.SecondaryGains[rangeBytes[i] >> 3 & 0x01];
                for (int j = 0; j < samples[i].Count; j++)
                {
                    // Masks the caller's list in place, which changes samples.
                    samples[i][j] = samples[i][j] & 0x3FFFF;
                    // An 18-bit two's-complement field, as in DecodeRawValue: 0x3FFFF gives -1 and
                    // 2^17 gives -131072.
                    var signedCode = (samples[i][j] & 0x3FFFF) >= Math.Pow(2, 17) ? (int)-(Math.Pow(2, 18) - samples[i][j]) : samples[i][j];
                    // This is the same scaling as DecodeRawValue, so the two must be changed
                    // together.
                    double voltage = signedCode * 2.5 * range / 327680;
                    voltages[i].Add(voltage);
                }
            }
            return 0;
        }

        /// <summary>
        /// 由上传原始值按档位计算电流
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ComputeCurrent(int raw, int offset, int gainBits, int rangeIndex, double adcRange)
        {
            // This sentinel is returned when the gain bits are not 0 to 3.
            double current = 9.9e+37;
            CalibrationChannel range;
            // If parsing fails, the method returns 1 instead of a current.
            if (!Enum.TryParse(rangeIndex.ToString(), out range))
            {
                return 1;
            }
            double scale = GetRangeScale(range);
            double voltage = DecodeRawValue((uint)raw, adcRange);
            // The offset is measured from the 32768 centre that EncodeSamples uses. For example,
            // offset 32768 gives 0 V, and offset 32668 gives 100 LSBs.
            double offsetVoltage = CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()] * (32768 - offset);
            switch (gainBits)
            {
                case 0:
                    // Gain bits 0 and 1 use the supplied offset, with divisors of 20 and 10. Gain
                    // bits 2 and 3 use a fixed 0.5125 of the reference, with divisors of 4 and 2.
                    current = (voltage - offsetVoltage) / (scale * 20d);
                    // Worked example: with voltage 0.2, offset voltage 0 and scale 10, gain bits 0
                    // give 0.2 / 200 = 0.001.
                    break;
                case 1:
                    current = (voltage - offsetVoltage) / (scale * 10d);
                    break;
                case 2:
                    current = (voltage - 0.5125 * CalibrationTables.ReferenceByVersion[ChannelMeterState.GetCurrentIndex()]) / (4d * scale);
                    break;
                case 3:
                    current = (voltage - 0.5125 * CalibrationTables.ReferenceByVersion[ChannelMeterState.GetCurrentIndex()]) / (2d * scale);
                    break;
            }
            return current;
        }

        /// <summary>
        /// 原始值转换为温度
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double ConvertToTemperature(uint value, double range)
        {
            // A decoded 1.54 V reads as 25 degrees, and 1.587 V reads as 35, since each 0.0047 V
            // is one degree.
            return (DecodeRawValue(value, range) - 1.54) / 0.0047 + 25d;
        }

        /// <summary>
        /// 组包读取值转换为温度
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ConvertToTemperatures(List<List<int>> samples,
            List<int> rangeBytes,
            out List<List<double>> temperatures)
        {
            temperatures = new List<List<double>>();

            for (int i = 0; i < samples.Count; i++)
            {
                temperatures.Add(new List<double>());
                // The gain comes from bit 3 of each row's range byte, so rangeBytes must have at
                // least one entry per row.
                double range = GainTables2.SecondaryGains[rangeBytes[i] >> 3 & 0x01];
                for (int j = 0; j < samples[i].Count; j++)
                {
                    // This inlines ConvertToTemperature's formula, so the constants in both places
                    // must match.
                    double temperature = (DecodeRawValue((uint)samples[i][j], range) - 1.54) / 0.0047 + 25d;
                    temperatures[i].Add(temperature);
                }
            }
            return 0;
        }

        /// <summary>
        /// 读取通道档位
        /// </summary>
        /// <returns>The range channel.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int DecodeBitFields( List<List<int>> fields,
            out List<List<double>> values )
        {
            // The output has the same shape as fields, and each entry becomes an integer part plus
            // quarter steps.
            values = new List<List<double>>();

            for (int i = 0; i < fields.Count; i++)
            {
                values.Add(new List<double>());
                for (int j = 0; j < fields[i].Count; j++)
                {
                    // The value is the extraction over bits 15 to 8, plus a fraction taken from
                    // the second extraction.
                    int integerPart = BitExtensions.ExtractBits(fields[i][j], 15, 8);
                    // The shift and mask keep bits 7 and 6 of the extracted value, each step worth
                    // 0.25. For example, 0b11 adds 0.75.
                    double fraction = (BitExtensions.ExtractBits(fields[i][j], 7, 0) >> 6 & 0x03) * 0.25;
                    values[i].Add(integerPart + fraction);
                }
            }
            return 0;
        }
    }
}
