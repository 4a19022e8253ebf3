using System.Linq;

namespace Device.PinRouting
{
    internal static class PinMappings
    {
        /// <summary>
        /// Per channel, the temperature register from 0x300 that holds its 16-bit field, two
        /// channels a register, and the shift of that field.
        /// </summary>
        internal static readonly int[][] PinRouting = Enumerable.Range(0, 8).Select(channel => new[] { 0x300 + 4 * (channel / 2), 16 * (channel % 2) }).ToArray();
    }
}
