/*
 * Checks a high and low current clamp pair against the current range set for each channel, and
 * writes any problems to the error log under one source tag. ReportCurrentClamp first turns each
 * channel's range index into a range value and a range name through the calibration and range
 * tables, and reports indices that have no calibration entry. It then tests both clamps against
 * every range it found, groups failing channels by their formatted limit text, and reports one
 * message per group. GetCurrentRange and ParseCurrentRange supply the uA, mA or A label and scale
 * for those messages, and BuildIndexNameMap lists the valid indices for the missing-range report.
 */
using ErrorHandler.Models;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CurrentClampReporting
{
    internal class CurrentClampReporter  
    {
        /// <summary>
        /// Checks the clamp pair against each channel's current range. The values in
        /// currentRangeByChannel are used as keys into the calibration range table, and the method
        /// reports range lookups and clamp limits that fall outside the range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReportCurrentClamp(
          Dictionary<string, int> currentRangeByChannel,
          double highClampValue,
          double lowClampValue)
        {
            try
            {
                bool isFailed = false;
                string missingRangeMessages = "";
                Dictionary<string, double> rangeByChannel = new Dictionary<string, double>();
                Dictionary<int, string> rangeNames = new Dictionary<int, string>();
                string rangeList = "";
                // An inverted pair is only logged; the range checks below still run with the same
                // values.
                if (highClampValue < lowClampValue)
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", Teldetra.Resources.ErrorMessages.CurrentClampHighLessThanLow());
                Dictionary<string, string> rangeNameByChannel = new Dictionary<string, string>();
                foreach (KeyValuePair<string, int> channelRange in currentRangeByChannel)
                {
                    int key = channelRange.Value;
                    // A channel whose index has no calibration entry never enters rangeByChannel,
                    // so it gets no clamp check below.
                    if (Instrument.Calibration.CalibrationTables.CurrentRangeValues.ContainsKey(key))
                    {
                        double d = Instrument.Calibration.CalibrationTables.CurrentRangeValues[key];
                        // The name is found by exact double equality with the calibration value.
                        // First throws when no named range matches; the generic catch then logs it
                        // and the whole check ends.
                        string rangeName = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == d).Select(n => n.Key).First();
                        rangeByChannel.Add(channelRange.Key, d);
                        rangeNameByChannel.Add(channelRange.Key, rangeName);
                    }
                    else
                    {
                        isFailed = true;
                        // The list of valid index and name pairs is built once, on the first
                        // missing index, and reused for every later message.
                        if (rangeNames.Count == 0)
                        {
                            BuildIndexNameMap(out rangeNames);
                            foreach (KeyValuePair<int, string> rangeEntry in rangeNames)
                                rangeList += string.Format("({0},{1}),", rangeEntry.Key, rangeEntry.Value);
                        }
                        missingRangeMessages = missingRangeMessages + string.Format(Teldetra.Resources.ErrorMessages.CurrentRangeNotExist(), key, channelRange.Key, rangeList.TrimEnd(',')) + "\n";
                    }
                }
                if (isFailed)
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", missingRangeMessages);
                // Reset so the clamp phase reports only its own failures, apart from any missing
                // ranges.
                isFailed = false;
                Dictionary<string, List<string>> exceedHighClampSite = new Dictionary<string, List<string>>();
                Dictionary<string, List<string>> exceedLowClampSite = new Dictionary<string, List<string>>();
                foreach (KeyValuePair<string, double> channelRange in rangeByChannel)
                {
                    // The high clamp passes only between 9% and 106% of the range value. For a
                    // range value of 0.02 that is 0.0018 to 0.0212, so a high clamp of 0.025 or
                    // 0.001 fails. The message shows the limits as 105% and 10%, slightly inside
                    // the bounds actually tested.
                    if (highClampValue > channelRange.Value * 1.06 || highClampValue < channelRange.Value * 0.09000000000000001)
                    {
                        isFailed = true;
                        string unitText;
                        double unitScale;
                        GetCurrentRange(channelRange.Value, out string _, out unitText, out unitScale);
                        // Channels whose ranges format to the same limit text share one entry, so
                        // each distinct range is reported once with its channels gathered.
                        string key = string.Format(Teldetra.Resources.ErrorMessages.Range(),
                            channelRange.Value * 1.05 * unitScale,
                            unitText,
                            channelRange.Value * 0.1 * unitScale,
                            unitText);
                        if (exceedHighClampSite.Count > 0 && exceedHighClampSite.ContainsKey(key))
                        {
                            exceedHighClampSite[key].Add(channelRange.Key);
                        }
                        else
                        {
                            exceedHighClampSite.Add(key, new List<string>() { channelRange.Key });
                        }
                    }
                    // Mirrors the high test with negated limits. For a range value of 0.02 the low
                    // clamp must lie between -0.0212 and -0.0018, so a low clamp of 0 fails.
                    if (lowClampValue < channelRange.Value * 1.06 * -1.0 || lowClampValue > channelRange.Value * 0.09000000000000001 * -1.0)
                    {
                        isFailed = true;
                        string unitText;
                        double unitScale;
                        GetCurrentRange(channelRange.Value, out string _, out unitText, out unitScale);
                        string key = string.Format(Teldetra.Resources.ErrorMessages.Range(),
                            channelRange.Value * 1.05 * -1.0 * unitScale,
                            unitText,
                            channelRange.Value * 0.1 * -1.0 * unitScale,
                            unitText);
                        if (exceedLowClampSite.Count > 0 && exceedLowClampSite.ContainsKey(key))
                        {
                            exceedLowClampSite[key].Add(channelRange.Key);
                        }
                        else
                        {
                            exceedLowClampSite.Add(key, new List<string>() { channelRange.Key });
                        }
                    }
                }
                if (isFailed)
                {
                    string clampMessages = string.Empty;
                    if (exceedHighClampSite.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<string>> rangeChannels in exceedHighClampSite)
                        {
                            string unitText;
                            double unitScale;
                            // Unit and scale are taken from the grouped limit text, so the clamp
                            // value is printed in the same unit as the limits.
                            ParseCurrentRange(rangeChannels.Key, out unitText, out unitScale);
                            // Each group yields one line. Only its first channel supplies the
                            // range name, and every channel in a group has the same limit text.
                            clampMessages = clampMessages + string.Format(Teldetra.Resources.ErrorMessages.OutOfCurrentClampRange(),
                                highClampValue * unitScale,
                                unitText,
                                "CurrentClampHigh",
                                rangeChannels.Key,
                                rangeNameByChannel[rangeChannels.Value[0]]) + System.Environment.NewLine;
                        }
                    }
                    if (exceedLowClampSite.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<string>> rangeChannels in exceedLowClampSite)
                        {
                            string unitText;
                            double unitScale;
                            ParseCurrentRange(rangeChannels.Key, out unitText, out unitScale);
                            clampMessages = clampMessages + string.Format(Teldetra.Resources.ErrorMessages.OutOfCurrentClampRange(),
                                lowClampValue * unitScale,
                                unitText,
                                "CurrentClampLow",
                                rangeChannels.Key,
                                rangeNameByChannel[rangeChannels.Value[0]]) + System.Environment.NewLine;
                        }
                    }
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", clampMessages);
                }
            }
            catch (SITEException ex)
            {
                // A SITEException goes to the caller unchanged. Any other exception is logged with
                // its stack trace, and the method returns without rethrowing.
                throw;
            }
            catch (System.Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Maps each calibration index to the name of the range with exactly its value. First
        /// throws if a value has no named range, and that exception leaves this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BuildIndexNameMap(out Dictionary<int, string> rangeNames)
        {
            rangeNames = new Dictionary<int, string>();
            foreach (KeyValuePair<int, double> keyValuePair in Instrument.Calibration.CalibrationTables.CurrentRangeValues)
            {
                double value = keyValuePair.Value;
                string rangeName = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == value).Select(n => n.Key).First();
                rangeNames.Add(keyValuePair.Key, rangeName);
            }
        }

        /// <summary>
        /// Does the same lookup keyed by range value instead of index, so Add throws if two
        /// calibration indices hold the same value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BuildValueNameMap(out Dictionary<double, string> rangeNames)
        {
            rangeNames = new Dictionary<double, string>();
            foreach (KeyValuePair<int, double> keyValuePair in Instrument.Calibration.CalibrationTables.CurrentRangeValues)
            {
                double value = keyValuePair.Value;
                string rangeName = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == value).Select(n => n.Key).First();
                rangeNames.Add(value, rangeName);
            }
        }

        /// <summary>
        /// Takes the unit from the first range name whose value exactly equals currentValue. A name
        /// containing "ua" in any case gives uA and 1e6; otherwise "ma" gives mA and 1e3; otherwise
        /// the result is A and 1. With no match the miss is logged, the unit stays empty and the
        /// scale stays 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void GetCurrentRange(
          double currentValue,
          out string rangeText,
          out string unitText,
          out double unitScale)
        {
            rangeText = string.Empty;
            unitText = string.Empty;
            unitScale = 1.0;
            List<string> rangeNames = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == currentValue).Select(n => n.Key).ToList();
            if (rangeNames.Count > 0)
            {
                if (rangeNames[0].ToLower().Contains("ua"))
                {
                    unitScale = 1000000.0;
                    unitText = "uA";
                }
                else if (rangeNames[0].ToLower().Contains("ma"))
                {
                    unitScale = 1000.0;
                    unitText = "mA";
                }
                else
                {
                    unitScale = 1.0;
                    unitText = "A";
                }
            }
            else
                Diagnostics.ErrorLog.ReportStringPair("Dps8.GetCurrentRangeName", string.Format("Can't find current range name of {0}.", currentValue));
        }

        /// <summary>
        /// "uA", "mA" and "A" are recognised. Any other text is reported and keeps a scale factor
        /// of 1 with an empty label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ParseCurrentRange(string key, out string unitText, out double unitScale)
        {
            unitText = string.Empty;
            unitScale = 1.0;
            if (key.ToLower().Contains("ua"))
            {
                unitText = "uA";
                unitScale = 1000000.0;
            }
            else if (key.ToLower().Contains("ma"))
            {
                unitText = "mA";
                unitScale = 1000.0;
            }
            else if (key.Contains("A"))
                unitText = "A";
            else
                Diagnostics.ErrorLog.ReportStringPair("Dps8.GetCurrentRangeName", string.Format(Teldetra.Resources.ErrorMessages.UnSupportedCurrentUnit(), key));
        }
    }
}
