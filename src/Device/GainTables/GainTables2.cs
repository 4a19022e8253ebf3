namespace Device.GainTables
{
    internal static class GainTables2
    {
        /// <summary>
        /// Input range in volts of the 18-bit ADC, selected by bit 3 of the hardware version: +-10 V
        /// or +-5 V.
        /// </summary>
        internal static readonly double[] SecondaryGains = { 10.0, 5.0 };
    }
}
