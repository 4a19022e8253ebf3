using System;
using ChannelMeter;
using Instrument.Calibration;

namespace VoltageConversion
{
    internal class VoltageCodeConverter
    {
        #region ConvertTextToBinary
        /// <summary>
        /// Codes are offset by upperLimit; e.g. with a 0.001 V step, 1.5 V and offset 100 gives
        /// 1600.
        /// </summary>
        internal static int VoltageToCodeWithOffset(double voltage, int upperLimit)
        {
            // Every conversion uses the step size of the range currently selected in
            // ChannelMeterState, so switching range changes results.
            return (int)System.Math.Round((voltage / CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()]) + upperLimit, 0);
        }
        internal static double CodeDifferenceToVoltage(int voltage, int offsetValue)
        {
            return  (voltage - offsetValue) * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()];
        }
        internal static double CodeToVoltage(int code)
        {
            double voltageDps8 = code * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()];
            return voltageDps8;
        }
        internal static int VoltageToCode(double voltage)
        {
            return (int)System.Math.Round((voltage / CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()]));
        }
        internal static double OffsetCodeToVoltage(int code)
        {
            // Code 32768 maps to 0 V and larger codes to negative voltages.
            double voltageDps8 = (32768 - code) * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()];
            return voltageDps8;
        }
        internal static double NegatedCodeToVoltage(int code)
        {
            double voltageDps8 = CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()] * code * (-1);
            return voltageDps8;
        }

        internal static int VoltageToRawCodeWithGain(double voltage, int modeIndex, int rangeIndex)
        {
            double maxVoltageVzVu = CalibrationTables.ScaleByRange[rangeIndex];
            double rangeVoltageVzVu = CalibrationTables.LimitsByMode[ChannelMeterState.GetCurrentIndex()][modeIndex];
            // Mid-scale 32768 is zero; the voltage is scaled by the mode limit and range scale
            // before division by the step.
            int limitbitone = (int)Math.Round(voltage * rangeVoltageVzVu * maxVoltageVzVu / CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()] + 32768);
            return limitbitone;
        }

        internal static double RawCodeToVoltageWithGain(int code, int modeIndex, int rangeIndex)
        {
            double maxVoltageVzVu = CalibrationTables.ScaleByRange[rangeIndex];
            double rangeVoltageVzVu = CalibrationTables.LimitsByMode[ChannelMeterState.GetCurrentIndex()][modeIndex];
            // Inverse of VoltageToRawCodeWithGain, apart from the rounding.
            double bitdecimalMax9High = (code - 32768) * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()] / (maxVoltageVzVu * rangeVoltageVzVu);
            return bitdecimalMax9High;
        }

        internal static double CodeDifferenceScaled(int code, int offsetCode)
        {
            double bitVolatgeDps8High = (code * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()]) - (offsetCode * CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()]) + 0;
            return bitVolatgeDps8High;
        }

        internal static int VoltageToCodeWithOffsetRaw(double voltage, int offsetCode)
        {
            int voltageDecimalLow0 = (int)Math.Round(((voltage - 0) / CalibrationTables.LsbByRange[ChannelMeterState.GetCurrentIndex()]) + offsetCode);
            return voltageDecimalLow0;
        }

        internal static double RawCodeToVolts(int code)
        {
            // Only the low 18 bits count; values at or above half scale are treated as
            // negative.
            int Is4Complement = (code & 262143);
            long accumulate = Is4Complement >= CalibrationTables.HalfCurrentScale ? -(long)(CalibrationTables.CurrentScale - Is4Complement) : Is4Complement;
            var voltage = ((double)accumulate) * CalibrationTables.CurrentLsb * 2.5 / 2.5;
            return voltage;
        }

        internal static double ComputeVoltageWithGain(int code, int resolutionIndex, int offsetCode)
        {
            double voltageInfinite = CalibrationTables.ResolutionByRange[resolutionIndex];
            double higherLimit = 9.9E37;
            double accumulate = RawCodeToVolts(code);  // code数转电压
            // A resolution of exactly 1 returns the raw voltage with no offset correction.
            if (voltageInfinite == 1)
            {
                higherLimit = accumulate;
            }
            else
            {
                double super = NegatedCodeToVoltage(offsetCode);
                higherLimit = (accumulate / voltageInfinite) + super;
            }
            return higherLimit;
        }

        internal static double ComputeCalibrationOffset(int code, int modeIndex, int rangeIndex, int offsetCode)
        {
            double accumulate = RawCodeToVolts(code);
            double bitInfinite = OffsetCodeToVoltage(offsetCode);
            double lowerLimit = 9.9E37;
            double Infinite = CalibrationTables.ScaleByRange[rangeIndex];
            double codeBitValue = CalibrationTables.ResolutionByRange[rangeIndex];
            double voltageBitValue = CalibrationTables.LimitsByMode[ChannelMeterState.GetCurrentIndex()][modeIndex];
            // Range indices outside 0 to 3 return the 9.9E37 sentinel.
            if (rangeIndex == 1 || rangeIndex == 0)
            {
                lowerLimit = ((accumulate - bitInfinite) / (voltageBitValue * Infinite));
            }
            else if (rangeIndex == 2 || rangeIndex == 3)
            {
                lowerLimit = (accumulate - 0.5125 * CalibrationTables.FullScaleByRange[ChannelMeterState.GetCurrentIndex()]) / (Infinite * codeBitValue * voltageBitValue);
            }
            return lowerLimit;
        }

        internal static double RawCodeToTemperature(int code)
        {
            double accumulate = RawCodeToVolts(code);
            // Assumes 1.54 V at 25 degrees and 0.0047 V per degree; e.g. 1.587 V gives 35 degrees.
            double vce = (accumulate - 1.54) / 0.0047 + 25;
            return vce;
        }
        #endregion
    }
}
