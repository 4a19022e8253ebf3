/*
 * Holds the static channel selection that every DpsDiag instance dispatches to, and fills it from
 * a channel list. Channels runs the resource check and lets the single-channel parser update
 * ChannelProperties by reference. It then stores and returns a new instance. SITEException
 * propagates, and other failures are logged and give null.
 */
using System;
using System.ComponentModel;
using Teldetra.ChannelParse;
using Teldetra.Models;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using DpsCardInitialization;

namespace Teldetra.DpsDiag
{
    public partial class DpsDiag
    {
        internal static ChannelListProperties<DpsDiag> ChannelProperties = new ChannelListProperties<DpsDiag>();

        /// <summary>
        /// Hidden from editor completion, but still public and callable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsDiag Channels(string channelList)
        {
            try
            {
                string strErrMsg = "";

                CardValidation.CardChecker.CheckResourceParse();

                Channel<DpsDiag>.ParseSingleChannels(channelList, CardInitializer.Cards, ref ChannelProperties, ref strErrMsg);

                ChannelProperties.ObjChannels = new DpsDiag();
                return ChannelProperties.ObjChannels;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                return null;
            }
        }
    }
}
