using ErrorHandler.Models;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CurrentClampReporting
{
    internal class CurrentClampReporter  
    {
        /// <summary>
        /// Checks the clamp pair against each channel's current range. The values in eachLineInfo
        /// are used as keys into the calibration range table, and the method reports range lookups
        /// and clamp limits that fall outside the range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReportCurrentClamp(
          Dictionary<string, int> eachLineInfo,
          double highClampValue,
          double lowClampValue)
        {
            try
            {
                bool flag1 = false;
                string str1 = "";
                Dictionary<string, double> dictionary = new Dictionary<string, double>();
                Dictionary<int, string> hardBinMapping = new Dictionary<int, string>();
                string str2 = "";
                // An inverted pair is reported but not rejected. Checking continues with the same
                // values.
                if (highClampValue < lowClampValue)
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", Teldetra.Resources.ErrorMessages.CurrentClampHighLessThanLow());
                Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
                foreach (KeyValuePair<string, int> keyValuePair in eachLineInfo)
                {
                    int key = keyValuePair.Value;
                    // Keys missing from the calibration table are collected into one error. The
                    // error lists every valid index and name pair, and that list is built only
                    // once per call.
                    if (Instrument.Calibration.CalibrationTables.CurrentRangeValues.ContainsKey(key))
                    {
                        double d = Instrument.Calibration.CalibrationTables.CurrentRangeValues[key];
                        // First() throws if no named range has exactly this value, and the throw
                        // is caught by the generic handler below. Values are compared with exact
                        // double equality.
                        string str3 = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == d).Select(n => n.Key).First();
                        dictionary.Add(keyValuePair.Key, d);
                        dictionary2.Add(keyValuePair.Key, str3);
                    }
                    else
                    {
                        flag1 = true;
                        if (hardBinMapping.Count == 0)
                        {
                            BuildIndexNameMap(out hardBinMapping);
                            foreach (KeyValuePair<int, string> keyValuePair1 in hardBinMapping)
                                str2 += string.Format("({0},{1}),", (object)keyValuePair1.Key, (object)keyValuePair1.Value);
                        }
                        // TrimEnd drops the trailing comma left after the last "(index,name)"
                        // pair.
                        str1 = str1 + string.Format(Teldetra.Resources.ErrorMessages.CurrentRangeNotExist(), (object)key, (object)keyValuePair.Key, (object)str2.TrimEnd(new char[1]
                        {
              ','
                        })) + "\n";
                    }
                }
                if (flag1)
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", str1);
                flag1 = false;
                Dictionary<string, List<string>> exceedHighClampSite = new Dictionary<string, List<string>>();
                List<string> stringList1 = new List<string>();
                Dictionary<string, List<string>> exceedLowClampSite = new Dictionary<string, List<string>>();
                List<string> stringList2 = new List<string>();
                foreach (KeyValuePair<string, double> keyValuePair in dictionary)
                {
                    // The high clamp must lie between 0.09 and 1.06 times the range value. For a
                    // 0.1 A range, a high clamp above 0.106 or below 0.009 is flagged.
                    if (highClampValue > keyValuePair.Value * 1.06 || highClampValue < keyValuePair.Value * 0.09000000000000001)
                    {
                        flag1 = true;
                        string unitText;
                        double num;
                        // The second out parameter receives the unit label, such as "mA", and the
                        // scale factor converts amps into that unit. The key built here therefore
                        // carries the unit text that ParseCurrentRange looks for later.
                        GetCurrentRange(keyValuePair.Value, out string _, out unitText, out num);
                        string key = string.Format(Teldetra.Resources.ErrorMessages.Range(), new object[4]
                        {
              (object) (keyValuePair.Value * 1.05 * num),
              (object) unitText,
              (object) (keyValuePair.Value * 0.1 * num),
              (object) unitText
                        });
                        // Channels whose limits format to the same range text share one entry. The
                        // first channel listed supplies the range name in the report.
                        if (exceedHighClampSite.Count > 0 && exceedHighClampSite.ContainsKey(key))
                        {
                            exceedHighClampSite[key].Add(keyValuePair.Key);
                        }
                        else
                        {
                            exceedHighClampSite.Add(key, new List<string>()
              {
                keyValuePair.Key
              });
                            stringList1.Add(key);
                        }
                    }
                    // The low clamp is checked against the negated bounds. For a 0.1 A range,
                    // values below -0.106 or above -0.009 are flagged.
                    if (lowClampValue < keyValuePair.Value * 1.06 * -1.0 || lowClampValue > keyValuePair.Value * 0.09000000000000001 * -1.0)
                    {
                        flag1 = true;
                        string unitText;
                        double num;
                        GetCurrentRange(keyValuePair.Value, out string _, out unitText, out num);
                        string key = string.Format(Teldetra.Resources.ErrorMessages.Range(), new object[4]
                        {
              (object) (keyValuePair.Value * 1.05 * -1.0 * num),
              (object) unitText,
              (object) (keyValuePair.Value * 0.1 * -1.0 * num),
              (object) unitText
                        });
                        if (exceedLowClampSite.Count > 0 && exceedLowClampSite.ContainsKey(key))
                        {
                            exceedLowClampSite[key].Add(keyValuePair.Key);
                        }
                        else
                        {
                            exceedLowClampSite.Add(key, new List<string>()
              {
                keyValuePair.Key
              });
                            stringList2.Add(key);
                        }
                    }
                }
                if (flag1)
                {
                    string empty = string.Empty;
                    if (exceedHighClampSite.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<string>> keyValuePair in exceedHighClampSite)
                        {
                            string unitText;
                            double num;
                            // The unit is recovered from the text of the range key, so the clamp
                            // value is printed in the same unit as that range.
                            ParseCurrentRange(keyValuePair.Key, out unitText, out num);
                            empty = empty + string.Format(Teldetra.Resources.ErrorMessages.OutOfCurrentClampRange(), new object[5]
                            {
                (object) (highClampValue * num),
                (object) unitText,
                (object) "CurrentClampHigh",
                (object) keyValuePair.Key,
                (object) dictionary2[keyValuePair.Value[0]]
                            }) + System.Environment.NewLine;
                        }
                    }
                    if (exceedLowClampSite.Count > 0)
                    {
                        foreach (KeyValuePair<string, List<string>> keyValuePair in exceedLowClampSite)
                        {
                            string unitText;
                            double num;
                            ParseCurrentRange(keyValuePair.Key, out unitText, out num);
                            empty = empty + string.Format(Teldetra.Resources.ErrorMessages.OutOfCurrentClampRange(), new object[5]
                            {
                (object) (lowClampValue * num),
                (object) unitText,
                (object) "CurrentClampLow",
                (object) keyValuePair.Key,
                (object) dictionary2[keyValuePair.Value[0]]
                            }) + System.Environment.NewLine;
                        }
                    }
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.SetCurrentClamp", empty);
                }
            }
            catch (SITEException ex)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Maps calibration index to range name. First() throws when a calibration value has no
        /// matching named range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BuildIndexNameMap(out Dictionary<int, string> hardBinMapping)
        {
            hardBinMapping = new Dictionary<int, string>();
            foreach (KeyValuePair<int, double> keyValuePair in Instrument.Calibration.CalibrationTables.CurrentRangeValues)
            {
                double value = keyValuePair.Value;
                string str = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == value).Select(n => n.Key).First();
                hardBinMapping.Add(keyValuePair.Key, str);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BuildValueNameMap(out Dictionary<double, string> hardBinMapping)
        {
            hardBinMapping = new Dictionary<double, string>();
            foreach (KeyValuePair<int, double> keyValuePair in Instrument.Calibration.CalibrationTables.CurrentRangeValues)
            {
                double value = keyValuePair.Value;
                string str = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == value).Select(n => n.Key).First();
                // Add throws if two calibration indices share the same current value.
                hardBinMapping.Add(value, str);
            }
        }

        /// <summary>
        /// Leaves the scale factor at 1 and the labels empty when no range name matches the value
        /// exactly. Matching on the name is case-insensitive, and "ua" is tested before "ma".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void GetCurrentRange(
          double currentValue,
          out string unitText,
          out string divideText,
          out double unit)
        {
            unitText = string.Empty;
            divideText = string.Empty;
            unit = 1.0;
            List<string> list = Teldetra.Ranges.RangeTables.CurrentRanges.Where(n => n.Value == currentValue).Select(n => n.Key).ToList<string>();
            if (list.Count > 0)
            {
                if (list[0].ToLower().Contains("ua"))
                {
                    unit = 1000000.0;
                    divideText = "uA";
                }
                else if (list[0].ToLower().Contains("ma"))
                {
                    unit = 1000.0;
                    divideText = "mA";
                }
                else
                {
                    unit = 1.0;
                    divideText = "A";
                }
            }
            else
                Diagnostics.ErrorLog.ReportStringPair("Dps8.GetCurrentRangeName", string.Format("Can't find current range name of {0}.", (object)currentValue));
        }

        /// <summary>
        /// "uA", "mA" and "A" are recognised. Any other text is reported and keeps a scale factor
        /// of 1 with an empty label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ParseCurrentRange(string key, out string unitText, out double unit)
        {
            unitText = string.Empty;
            unit = 1.0;
            if (key.ToLower().Contains("ua"))
            {
                unitText = "uA";
                unit = 1000000.0;
            }
            else if (key.ToLower().Contains("ma"))
            {
                unitText = "mA";
                unit = 1000.0;
            }
            else if (key.Contains("A"))
                unitText = "A";
            else
                Diagnostics.ErrorLog.ReportStringPair("Dps8.GetCurrentRangeName", string.Format(Teldetra.Resources.ErrorMessages.UnSupportedCurrentUnit(), (object)key));
        }
    }
}
