using System.Collections.Generic;

namespace Teldetra.Ranges
{
    internal static class RangeTables
    {
        /// <summary>
        /// The named current ranges of the AD5560 in amps; each value equals its entry in
        /// CalibrationTables.CurrentRangeValues, which is looked up here by exact value.
        /// </summary>
        internal static readonly Dictionary<string, double> CurrentRanges = new Dictionary<string, double>
        {
            { "5uA", 5e-6 },
            { "25uA", 25e-6 },
            { "250uA", 250e-6 },
            { "2500uA", 2500e-6 },
            { "25mA", 25e-3 },
            { "500mA", 500e-3 },
            { "1200mA", 1200e-3 },
        };
    }
}
