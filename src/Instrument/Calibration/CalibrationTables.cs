using System;
using System.Collections.Generic;
using System.Linq;
using ChannelCalibration;

namespace Instrument.Calibration
{
    /// <summary>
    /// Conversion constants of the AD5560 channels. The tables indexed by the model index
    /// (ChannelMeterState.GetCurrentIndex(), the card's hardware version 0-15) hold one entry per
    /// version: versions 0 and 1 run the AD5560 from a 2.5 V reference and later ones from 5 V,
    /// which is why their standby clamp codes lie twice as far from mid-scale.
    /// </summary>
    internal static class CalibrationTables
    {
        /// <summary>
        /// Volts per code of the 16-bit force and clamp DACs: 5.125 x VREF / 2^16.
        /// </summary>
        internal static readonly double[] DacLsbByVersion = ByVersion(5.125 * 2.5 / 65536, 5.125 * 5.0 / 65536);

        /// <summary>
        /// The reference voltage; the measure output in the 0.2 gain modes is centred at 0.5125 of
        /// it.
        /// </summary>
        internal static readonly double[] ReferenceByVersion = ByVersion(2.5, 5.0);

        /// <summary>
        /// Sense resistor in ohms by current range code (5uA ... 1200mA): 0.5 V across it at full
        /// scale.
        /// </summary>
        internal static readonly double[][] SenseResistorsByVersion = Enumerable.Repeat(new[] { 100e3, 20e3, 2e3, 200d, 20d, 0.5 / 500e-3, 0.5 / 1200e-3 }, 16).ToArray();

        /// <summary>
        /// MI gain by the GAIN bits 13:12 of register 1.
        /// </summary>
        internal static readonly double[] MeasureCurrentGainByGainBits = { 20, 10, 20, 10 };

        /// <summary>
        /// Measure output gain by the same GAIN bits.
        /// </summary>
        internal static readonly double[] MeasureOutputGainByGainBits = { 1, 1, 0.2, 0.2 };

        /// <summary>
        /// The GAIN bits per voltage range and current range: MI gain 10 on the 2.5 V reference,
        /// so that a clamp of 1.06 times the range stays within the clamp DAC, and 20 on 5 V.
        /// </summary>
        internal static readonly Dictionary<string, Dictionary<CalibrationChannel, int>>[] GainBitsByVersion = ByVersion(Gains(1), Gains(0));

        /// <summary>
        /// Amps by current range code, as RangeTables.CurrentRanges names them.
        /// </summary>
        internal static readonly Dictionary<int, double> CurrentRangeValues = new Dictionary<int, double>
        {
            { 0, 5e-6 }, { 1, 25e-6 }, { 2, 250e-6 }, { 3, 2500e-6 }, { 4, 25e-3 }, { 5, 500e-3 }, { 6, 1200e-3 }
        };

        /// <summary>
        /// The 18-bit ADC codes: two's complement, half scale 2^17.
        /// </summary>
        internal const int AdcHalfScale = 131072;
        internal const int AdcFullScale = 262144;

        /// <summary>
        /// Volts per code of the 18-bit ADC on its +-10 V range.
        /// </summary>
        internal const double AdcLsb = 10.0 / AdcHalfScale;

        private static T[] ByVersion<T>(T versionZeroAndOne, T later)
        {
            return Enumerable.Range(0, 16).Select(version => version <= 1 ? versionZeroAndOne : later).ToArray();
        }

        private static Dictionary<string, Dictionary<CalibrationChannel, int>> Gains(int gain)
        {
            return new Dictionary<string, Dictionary<CalibrationChannel, int>>
            {
                { "N2VP9V", Enumerable.Range((int)CalibrationChannel.I_5uA, 7).ToDictionary(range => (CalibrationChannel)range, range => gain) }
            };
        }
    }
}
