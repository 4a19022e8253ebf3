/*
 * Selects DpsBrd boards either by slot names or by a single serial number. Both factories run the
 * resource check, let a parser update the shared static ChannelProperties by reference, and then
 * store and return a new DpsBrd. Because every instance dispatches through that static field, each
 * new selection also retargets all instances returned earlier. SITEException is rethrown, and
 * other failures are logged and give null.
 */
using System;
using System.Linq;
using Teldetra.ChannelParse;
using Teldetra.Models;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using DpsCardInitialization;

namespace Teldetra.DpsBrd.Misc
{
    public partial class DpsBrd
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsBrd Slot(string slotNameList)
        {
            try
            {
                string strErrMsg = "";

                CardValidation.CardChecker.CheckResourceParse();

                // ParseSlot gets ChannelProperties by ref, so it can replace or update the
                // selection that the instance methods later dispatch to.
                SlotParse<DpsBrd>.ParseSlot(slotNameList, CardInitializer.Cards, ref ChannelProperties, ref strErrMsg);

                ChannelProperties.ObjChannels = new DpsBrd();
                return ChannelProperties.ObjChannels;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
                // A null return means a non-SITE failure was logged. SITEException is rethrown
                // above instead.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsBrd FromSerialNo(string serialNo)
        {
            try
            {
                // A null serialNo makes the Contains call below throw NullReferenceException,
                // which the general catch logs before returning null.
                CardValidation.CardChecker.CheckResourceParse();
                // A comma-separated list is reported as an error here. Whether execution then
                // continues depends on RaiseTwoStrings, which may throw.
                if (serialNo.Contains(","))
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("DpsBrd.SerialNo", string.Format(Teldetra.Resources.ErrorMessages.JustSupportOneSerialNo(), serialNo));
                }

                string strErrMsg = "";

                SerialNoParse<DpsBrd>.ParseSN(serialNo, CardInitializer.Cards, ref ChannelProperties, ref strErrMsg, true);

                ChannelProperties.ObjChannels = new DpsBrd();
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
