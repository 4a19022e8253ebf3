/*
 * Turns per-channel state codes, keyed by channel name, into at most one error-log report per
 * call. Each method walks the dictionary once and collects the names whose value meets its own
 * test. It also collects every name seen, so the message can show the flagged channels next to all
 * checked ones. An empty dictionary, or one with no match, reports nothing. SITEException passes
 * through to the caller; any other exception is written as a stack trace and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorHandler.Models;
using ErrorHandler;
using Diagnostics;
using Ins.Resources;

namespace DpsStateChecks
{
    internal class DpsStateChecker
    {
        #region SetHighImpedanceMode
        public static void ReportHighImpedance(Dictionary<string, int> channelStates)
        {
            try
            {
                var isFlagged = false;
                var flaggedChannels = new List<string>();
                var checkedChannels = new List<string>();
                foreach (var each in channelStates)
                {
                    // The test looks only at the lowest bit, so 1 and 3 are flagged while 0 and 2
                    // are not.
                    if ((each.Value & 1) == 1)
                    {
                        isFlagged = true;
                        flaggedChannels.Add(each.Key);
                    }
                    // Every key is added whether flagged or not, in the dictionary's enumeration
                    // order.
                    checkedChannels.Add(each.Key);
                }
                if (isFlagged) { ErrorLog.ReportStringPair("Dps8.SetHighImpedanceMode", string.Format(ErrorMessages.HighImpedanceModeConflict(), String.Join(",", flaggedChannels), String.Join(",", checkedChannels))); }

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Non-SITE exceptions end here, so the caller sees no failure from them.
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion

        #region Connect
        public static void ReportConnectFailure(Dictionary<string, int> channelStates)
        {
            try
            {
                var isFlagged = false;
                var flaggedChannels = new List<string>();
                var checkedChannels = new List<string>();
                foreach (var each in channelStates)
                {
                    // Only a state of exactly 0 is flagged; for {A:0, B:2} the report lists A,
                    // then A,B.
                    if (each.Value == 0)
                    {
                        isFlagged = true;
                        flaggedChannels.Add(each.Key);
                    }
                    checkedChannels.Add(each.Key);
                }
                if (isFlagged) { ErrorLog.ReportStringPair("Dps8.Connect", string.Format(ErrorMessages.HighImpedanceModeConflict(), String.Join(",", flaggedChannels), String.Join(",", checkedChannels))); }

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion

        #region ConnectHighSense
        public static void ReportHighSenseFailure(Dictionary<string, int> channelStates)
        {
            try
            {
                var isFlagged = false;
                var flaggedChannels = new List<string>();
                var checkedChannels = new List<string>();
                foreach (var each in channelStates)
                {
                    // Only a state of exactly 1 is flagged, unlike the bit test above: 3 is not
                    // flagged here.
                    if (each.Value == 1)
                    {
                        isFlagged = true;
                        flaggedChannels.Add(each.Key);
                    }
                    checkedChannels.Add(each.Key);
                }
                if (isFlagged) { ErrorLog.ReportStringPair("Dps8.ConnectHighSense", string.Format(ErrorMessages.ConnectHighSenseFailed(), String.Join(",", flaggedChannels), String.Join(",", checkedChannels))); }

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion
    }
}
