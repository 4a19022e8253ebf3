/*
 * Selects DpsDiag slots by name into the shared static ChannelProperties and returns a new
 * instance. Unlike Channels, it neither runs the resource check nor catches exceptions, so every
 * failure reaches the caller.
 */
using Teldetra.ChannelParse;
using Teldetra.Models;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using Teldetra.Dps;
using DpsCardInitialization;

namespace Teldetra.DpsDiag
{
    public partial class DpsDiag
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsDiag Slot(string slotNameList)
        {
            string strErrMsg = "";

            SlotParse<DpsDiag>.ParseSlot(slotNameList, CardInitializer.Cards, ref ChannelProperties, ref strErrMsg);

            ChannelProperties.ObjChannels = new DpsDiag();
            return ChannelProperties.ObjChannels;
        }
    }
}
