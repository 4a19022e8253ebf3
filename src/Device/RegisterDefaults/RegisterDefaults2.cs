using System.Collections.Generic;

namespace Device.RegisterDefaults
{
    /// <summary>
    /// Register tables written in order: FPGA registers by address, or AD5560 registers by
    /// address for the trim codes.
    /// </summary>
    internal static class RegisterDefaults2
    {
        /// <summary>
        /// Power on: the DPS enable, then the power enable of all eight channels.
        /// </summary>
        internal static readonly Dictionary<uint, int> ResetValues = new Dictionary<uint, int>
        {
            { 0x524, 0x01 }, { 0x508, 0xFF }
        };

        /// <summary>
        /// Power off, in the reverse order.
        /// </summary>
        internal static readonly Dictionary<uint, int> ClearedValues = new Dictionary<uint, int>
        {
            { 0x508, 0x00 }, { 0x524, 0x00 }
        };

        /// <summary>
        /// Soft reset, then the reload of the calibration data from the EEPROM.
        /// </summary>
        internal static readonly Dictionary<uint, int> ConfigRegisterValues = new Dictionary<uint, int>
        {
            { 0x10, 0x01 }, { 0x720, 0x01 }
        };

        /// <summary>
        /// Offset DAC, FIN DAC gain M and offset C for hardware versions 0 and 1 (2.5 V reference).
        /// </summary>
        internal static readonly Dictionary<uint, int> TrimCodesAlternate = new Dictionary<uint, int>
        {
            { 0x0B, 0x4500 }, { 0x09, 0xFFFF }, { 0x0A, 0x8000 }
        };

        /// <summary>
        /// The same for later versions (5 V reference).
        /// </summary>
        internal static readonly Dictionary<uint, int> TrimCodesNominal = new Dictionary<uint, int>
        {
            { 0x0B, 0x6200 }, { 0x09, 0xFFFF }, { 0x0A, 0x8000 }
        };
    }
}
