/*
 * Holds the static channel selection shared by every DpsBrd instance and exposes EEPROM and BRAM
 * accessors. Each property read constructs a new object, so two reads never return the same
 * instance.
 */
using Teldetra.Models;
using System.Runtime.CompilerServices;

namespace Teldetra.DpsBrd.Misc
{
    public partial class DpsBrd
    {
        #region Private Field

        internal static ChannelListProperties<DpsBrd> ChannelProperties = new ChannelListProperties<DpsBrd>();

        #endregion Private Field

        #region Public Property

        public DpsBrdEeprom Eeprom
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new DpsBrdEeprom(); }
        }

        public DpsBrdCalBRam BRAM
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new DpsBrdCalBRam(); }
        }

        #endregion Public Property
    }
}
