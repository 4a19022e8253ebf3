/*
 * Keeps per-card, per-channel voltage limit tables and checks a requested voltage against them.
 * InitializeLimits must run first to build both tables with default limits. SetLimit then
 * overwrites every entry with the bounds of the chosen supply rail, and CheckVoltageRange reads
 * them for the channels in the current DPS card context. Out-of-range channels are grouped by
 * their limits and reported in one error-log message. Non-SITE exceptions in CheckVoltageRange and
 * SetLimit are logged as stack traces rather than rethrown.
 */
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
        /// Indexed [board][channel]; the two tables are replaced together and read with the same
        /// indices, so they must keep the same shape.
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
                var isOutOfRange = false;
                Dictionary<string, List<string>> channelsByRange = new Dictionary<string, List<string>>();
                for (int i = 0; i < Dps.DpsCardContext.ChannelNoList.Count(); i++)
                {
                    for (int j = 0; j < Dps.DpsCardContext.ChannelNoList[i].Count(); j++)
                    {
                        // The handle is mapped to its row in the card table, which is the first
                        // index into both limit tables.
                        int board = CardInitializer.Cards.FindtheBoardIndexIntheTable((uint)Dps.DpsCardContext.HandleList[i]);
                        int channel = Dps.DpsCardContext.ChannelNoList[i][j];
                        // The bounds are the channel's rail limits in the tables that SetLimit
                        // fills.
                        if (voltage > UpperLimits[board][channel] || voltage < LowerLimits[board][channel])
                        {
                            // Both bounds are inclusive: on the N2V_P7V rail, -2 V and 9.2 V pass
                            // while 9.3 V is flagged.
                            isOutOfRange = true;
                            string channelName = Dps.DpsCardContext.DicHandleAndChannelNoLookupChannelNameTable[Dps.DpsCardContext.HandleList[i]][Dps.DpsCardContext.ChannelNoList[i][j]];

                            // Channels with the same limits share one key and one entry.
                            string key = string.Format(ErrorMessages.Range(), LowerLimits[board][channel], "V", UpperLimits[board][channel], "V");
                            if (channelsByRange.Count > 0 && channelsByRange.ContainsKey(key))
                            {
                                channelsByRange[key].Add(channelName);
                            }
                            else
                            {
                                channelsByRange.Add(key, new List<string>() { channelName });
                            }
                        }
                    }
                }
                if (isOutOfRange)
                {
                    List<string> rangeMessages = new List<string>();
                    foreach (var item in channelsByRange)
                    {
                        // Two channels outside -5.5 V to 5.5 V share one phrase listing both
                        // names, and phrases for different ranges are joined with semicolons.
                        rangeMessages.Add(string.Format("the channel {0} legal range is {1}", string.Join(",", item.Value), item.Key));
                    }
                    ErrorLog.ReportStringPair("Dps8.SetVoltage", string.Format(ErrorMessages.OutOfVoltageRange(), voltage, "V",string.Join("; ", rangeMessages)));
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
                // Reports when the tables are missing; the loops below index them up to cardCout
                // by maxChannel, so InitializeLimits must have created at least that many entries.
                if (UpperLimits == null || UpperLimits.Count == 0)
                {
                    ErrorLog.ReportStringPair("Dps8.SetLimit", "Voltage range limit array is null. Please make sure the DPS8 card have been initialized.");
                }
                for (int i = 0; i < CardInitializer.Cards.cardCout; i++)
                {
                    for (int j = 0; j < CardInitializer.Cards.maxChannel; j++)
                    {
                        // Only SetVoltageRange changes the tables; any other command leaves them
                        // as they are.
                        if (command == SmuCommand.SetVoltageRange)
                        {
                            var rail = (SupplyRailSelect)inputParam[0];
                            if (rail == SupplyRailSelect.N5V_P5V)
                            {
                                UpperLimits[i][j] = 5.5;
                                LowerLimits[i][j] = -5.5;
                            }
                            else if (rail == SupplyRailSelect.N2V_P7V)
                            {
                                UpperLimits[i][j] = 9.2;
                                LowerLimits[i][j] = -2;
                            }else
                            {
                                // An unknown rail leaves the entry unchanged and is reported with
                                // the list of valid rail names, once for each card and channel
                                // reached.
                                ErrorLog.ReportIndexed("SetLimit", (int)rail, rail.ToString(), string.Join(",", Enum.GetNames(typeof(SupplyRailSelect))));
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
        /// Replaces both tables with cardCount rows of channelCount channels at the N2V_P7V rail
        /// limits, -2 V to 9.2 V; call before SetLimit so the indices exist.
        /// </summary>
        public static void InitializeLimits(int cardCount, int channelCount)
        {
            UpperLimits = new List<List<double>>();
            LowerLimits = new List<List<double>>();

            // The loop variable is unsigned while cardCount is int, and a zero or negative count
            // leaves both tables empty.
            for (uint i = 0; i < cardCount; i++)
            {
                var upperLimits = new List<double>();
                var lowerLimits = new List<double>();

                for (int j = 0; j < channelCount; j++)
                {
                    upperLimits.Add(9.2);
                    lowerLimits.Add(-2);
                }
                UpperLimits.Add(upperLimits);
                LowerLimits.Add(lowerLimits);
            }
        }
        #endregion
    }
}
