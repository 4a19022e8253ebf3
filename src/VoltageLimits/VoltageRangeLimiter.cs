using System;
using System.Collections.Generic;
using System.Linq;
using ErrorHandler.Models;
using ErrorHandler;
using Teldetra.Dps;
using Diagnostics;
using DpsCardInitialization;
using Ins.Resources;
using Smu.Commands;
using Supply.Rails;

namespace VoltageLimits
{
    internal class VoltageRangeLimiter
    {
        #region VIP

        /// <summary>
        /// Indexed as [card][channel]; shaped by InitializeLimits and filled by SetLimit.
        /// </summary>
        public static List<List<double>> UpperLimits { get; set; }
        public static List<List<double>> LowerLimits { get; set; }

        #endregion

        #region SetVoltage

        /// <summary>
        /// Checks the output voltage against the legal range.
        /// </summary>
        /// <param name="voltage">The voltage.</param>
        public static void CheckVoltageRange(double voltage)
        {
            try
            {
                var Error = false;
                var ErrorMess = new List<string>();
                Dictionary<string, List<string>> dicError = new Dictionary<string, List<string>>();
                for (int i = 0; i < Dps.DpsCardContext.ChannelNoList.Count(); i++)
                {
                    for (int j = 0; j < Dps.DpsCardContext.ChannelNoList[i].Count(); j++)
                    {
                        int board = CardInitializer.Cards.FindtheBoardIndexIntheTable((uint)Dps.DpsCardContext.HandleList[i]);
                        int channel = Dps.DpsCardContext.ChannelNoList[i][j];
                        // The bounds are the channel's rail limits in the tables that SetLimit
                        // fills.
                        if (voltage > UpperLimits[board][channel] || voltage < LowerLimits[board][channel])
                        {
                            Error = true;
                            ///Pass handle return the cardSlotName
                            CardInitializer.Cards.FindtheSlotNameByHandle((uint)Dps.DpsCardContext.HandleList[i]);
                            Dps.DpsCardContext.ChannelNoList[i][j].ToString();
                            ///Return ChannelName
                            string ChannelName = Dps.DpsCardContext.DicHandleAndChannelNoLookupChannelNameTable[Dps.DpsCardContext.HandleList[i]][Dps.DpsCardContext.ChannelNoList[i][j]];
                            ErrorMess.Add(ChannelName);

                            // Channels with the same limits share one key and one entry.
                            string key = string.Format(ErrorMessages.Range(), LowerLimits[board][channel], "V", UpperLimits[board][channel], "V");
                            if (dicError.Count > 0 && dicError.ContainsKey(key))
                            {
                                dicError[key].Add(ChannelName);
                            }
                            else
                            {
                                dicError.Add(key, new List<string>() { ChannelName });
                            }
                        }
                    }
                }
                if (Error)
                {
                    List<string> ErrorMessageShow = new List<string>();
                    foreach (var item in dicError)
                    {
                        ErrorMessageShow.Add(string.Format("the channel {0} legal range is {1}", string.Join(",", item.Value), item.Key));
                    }
                    ErrorLog.ReportStringPair("Dps8.SetVoltage", string.Format(ErrorMessages.OutOfVoltageRange(), voltage, "V",string.Join("; ", ErrorMessageShow)));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion

        #region VCTRL
        public static void SetLimit(System.Collections.ArrayList inputParam, SmuCommand command, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                // An uninitialized table is logged, not returned from, so the indexing below can
                // still throw and be caught as a stack trace.
                if (UpperLimits == null || UpperLimits.Count == 0)
                {
                    ErrorLog.ReportStringPair("Dps8.SetLimit", "Voltage range limit array is null. Please make sure the DPS8 card have been initialized.");
                }
                for (int i = 0; i < CardInitializer.Cards.cardCout; i++)
                {
                    for (int j = 0; j < CardInitializer.Cards.maxChannel; j++)
                    {
                        int tmpi = i;
                        int tmpj = j;

                        // Only SetVoltageRange changes limits; any other command leaves the table
                        // untouched.
                        if (command == SmuCommand.SetVoltageRange)
                        {
                            // inputParam[0] must be a SupplyRailSelect; for example N5V_P5V gives
                            // -5.5 to 5.5 V on every channel.
                            var tmpLevel = (SupplyRailSelect)inputParam[0];
                            if (tmpLevel == SupplyRailSelect.N5V_P5V)
                            {
                                UpperLimits[tmpi][tmpj] = 5.5;
                                LowerLimits[tmpi][tmpj] = -5.5;
                            }
                            else if (tmpLevel == SupplyRailSelect.N2V_P7V)
                            {
                                UpperLimits[tmpi][tmpj] = 9.2;
                                LowerLimits[tmpi][tmpj] = -2;
                            }else
                            {
                                // An unknown rail is reported once per channel because this runs
                                // inside both loops.
                                ErrorLog.ReportIndexed("SetLimit", (int)tmpLevel, tmpLevel.ToString(), string.Join(",", Enum.GetNames(typeof(SupplyRailSelect))));
                            }
                        }
                    }
                }

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex) { ErrorLog.ReportStackTrace(ex); }
        }
        #endregion
        #region VIP
        /// <summary>
        /// Replaces both tables with px rows of py channels at the N2V_P7V rail limits, -2 V to
        /// 9.2 V; call before SetLimit so the indices exist.
        /// </summary>
        public static void InitializeLimits(int px, int py)
        {
            UpperLimits = new List<List<double>>();
            LowerLimits = new List<List<double>>();

            for (uint i = 0; i < px; i++)
            {
                // These inner lists are filled but never stored.
                List<double> innervtgHigList = new List<double>();
                List<double> innervtgLowList = new List<double>();

                var innerlistHigh = new List<double>();
                var innerlistLow = new List<double>();

                for (int j = 0; j < py; j++)
                {
                    innervtgHigList.Add(0);
                    innervtgLowList.Add(0);

                    innerlistHigh.Add(9.2);
                    innerlistLow.Add(-2);
                }
                UpperLimits.Add(innerlistHigh);
                LowerLimits.Add(innerlistLow);
            }
        }
        #endregion
    }
}
