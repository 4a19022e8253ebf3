/*
 * Converts between voltages, currents and temperature and the integer codes of the DAC and of
 * 18-bit ADC readings. Every DAC step, sense resistor and reference lookup is indexed by
 * ChannelMeterState.GetCurrentIndex(), so results depend on that state at call time. The same code
 * can give different values after that state changes. The measurement methods build on one
 * another: RawCodeToVolts turns an ADC reading into signed volts, and ComputeVoltageWithGain,
 * ComputeCalibrationOffset and RawCodeToTemperature start from it.
 */
using System;
using ChannelMeter;
using Instrument.Calibration;

namespace VoltageConversion
{
    internal class VoltageCodeConverter
    {
        #region ConvertTextToBinary
        /// <summary>
        /// Divides by the DAC step, adds upperLimit as a code offset, then rounds to the nearest
        /// integer; with a step of 0.001 V, 1.5 V and 10 give 1510. CodeDifferenceToVoltage
        /// reverses it, apart from rounding.
        /// </summary>
        internal static int VoltageToCodeWithOffset(double voltage, int upperLimit)
        {
            return (int)System.Math.Round((voltage / CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]) + upperLimit, 0);
        }
        internal static double CodeDifferenceToVoltage(int code, int offsetValue)
        {
            return  (code - offsetValue) * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()];
        }
        internal static double CodeToVoltage(int code)
        {
            return code * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()];
        }
        internal static int VoltageToCode(double voltage)
        {
            return (int)System.Math.Round((voltage / CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]));
        }
        /// <summary>
        /// Code 32768 gives 0 V and codes below it give positive volts, the opposite direction from
        /// RawCodeToVoltageWithGain.
        /// </summary>
        internal static double OffsetCodeToVoltage(int code)
        {
            return (32768 - code) * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()];
        }
        internal static double NegatedCodeToVoltage(int code)
        {
            return CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()] * code * (-1);
        }

        internal static int VoltageToRawCodeWithGain(double voltage, int currentRange, int gainBits)
        {
            double measureGain = CalibrationTables.MeasureCurrentGainByGainBits[gainBits];
            double senseResistor = CalibrationTables.SenseResistorsByVersion[ChannelMeterState.GetCurrentIndex()][currentRange];
            // Mid-scale 32768 is zero; the voltage is scaled by the sense resistor and measure
            // gain before division by the step.
            return (int)Math.Round(voltage * senseResistor * measureGain / CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()] + 32768);
        }

        /// <summary>
        /// Reverses VoltageToRawCodeWithGain without rounding: code 32768 maps to 0, and each step
        /// above it adds the DAC step divided by measure gain times sense resistance.
        /// </summary>
        internal static double RawCodeToVoltageWithGain(int code, int currentRange, int gainBits)
        {
            double measureGain = CalibrationTables.MeasureCurrentGainByGainBits[gainBits];
            double senseResistor = CalibrationTables.SenseResistorsByVersion[ChannelMeterState.GetCurrentIndex()][currentRange];
            return (code - 32768) * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()] / (measureGain * senseResistor);
        }

        internal static double CodeDifferenceScaled(int code, int offsetCode)
        {
            return (code * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]) - (offsetCode * CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]) + 0;
        }

        internal static int VoltageToCodeWithOffsetRaw(double voltage, int offsetCode)
        {
            return (int)Math.Round(((voltage - 0) / CalibrationTables.DacLsbByVersion[ChannelMeterState.GetCurrentIndex()]) + offsetCode);
        }

        internal static double RawCodeToVolts(int code)
        {
            // Only the low 18 bits count; values at or above half scale are treated as
            // negative.
            int adcCode = (code & 262143);
            // A masked code at or above AdcHalfScale becomes its distance below AdcFullScale,
            // negated, so AdcFullScale minus 1 becomes -1. Bits above the low 18 are dropped
            // first, so 262144 plus 5 reads as 5.
            long signedCode = adcCode >= CalibrationTables.AdcHalfScale ? -(long)(CalibrationTables.AdcFullScale - adcCode) : adcCode;
            return ((double)signedCode) * CalibrationTables.AdcLsb * 2.5 / 2.5;
        }

        internal static double ComputeVoltageWithGain(int code, int gainBits, int offsetCode)
        {
            double outputGain = CalibrationTables.MeasureOutputGainByGainBits[gainBits];
            double voltage = 9.9E37;
            double adcVoltage = RawCodeToVolts(code);  // code数转电压
            // An output gain of exactly 1 returns the raw voltage with no offset correction.
            if (outputGain == 1)
            {
                voltage = adcVoltage;
            }
            else
            {
                // The offset is applied negated, so an offset code of 100 subtracts 100 DAC steps
                // after the ADC voltage is divided by the output gain.
                double offsetVoltage = NegatedCodeToVoltage(offsetCode);
                voltage = (adcVoltage / outputGain) + offsetVoltage;
            }
            return voltage;
        }

        internal static double ComputeCalibrationOffset(int code, int currentRange, int gainBits, int offsetCode)
        {
            double adcVoltage = RawCodeToVolts(code);
            double offsetVoltage = OffsetCodeToVoltage(offsetCode);
            double current = 9.9E37;
            double measureGain = CalibrationTables.MeasureCurrentGainByGainBits[gainBits];
            double outputGain = CalibrationTables.MeasureOutputGainByGainBits[gainBits];
            double senseResistor = CalibrationTables.SenseResistorsByVersion[ChannelMeterState.GetCurrentIndex()][currentRange];
            // Gain bits outside 0 to 3 return the 9.9E37 sentinel.
            if (gainBits == 1 || gainBits == 0)
            {
                // Low gains subtract the offset voltage from OffsetCodeToVoltage before dividing
                // by resistance and measure gain.
                current = ((adcVoltage - offsetVoltage) / (senseResistor * measureGain));
            }
            else if (gainBits == 2 || gainBits == 3)
            {
                // The higher gains ignore offsetCode, subtract a fixed fraction of the current
                // reference voltage, and also divide by the output gain.
                current = (adcVoltage - 0.5125 * CalibrationTables.ReferenceByVersion[ChannelMeterState.GetCurrentIndex()]) / (measureGain * outputGain * senseResistor);
            }
            return current;
        }

        internal static double RawCodeToTemperature(int code)
        {
            double voltage = RawCodeToVolts(code);
            // Linear mapping: 1.54 V gives 25, and each 0.0047 V above that adds one unit.
            return (voltage - 1.54) / 0.0047 + 25;
        }
        #endregion
    }
}
