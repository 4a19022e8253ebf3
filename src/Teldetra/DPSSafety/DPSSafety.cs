/*
 * Selects card slots, then sends per-channel shutdown and alarm-read commands to the cards in that
 * selection through FunctionDispatcher. Slot parses a slot list into the static ChannelProperties
 * and returns a new instance. ShutDown and AlarmCheck read that handle list, so Slot has to run
 * first, and a later Slot call changes what every instance acts on. ShutDown widens the requested
 * channel masks with merged channels, dispatches once per hardware version, and then empties the
 * merger tables in CardInitializer.ChannelProperties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BoardControl;
using CardValidation;
using ChannelMeter;
using Diagnostics;
using DpsCardInitialization;
using ErrorHandler.Models;
using Teldetra.ChannelParse;
using Teldetra.Models;
using LogManagement;
using Smu.Commands;
using Utilities;

namespace Teldetra.DPSSafety
{
    public class DPSSafety
    {
        #region DPSPMU Parameter
        /// <summary>
        /// Shared by all instances. Slot writes the selection here, and the instance methods read
        /// HandleList and CardCount and rebuild ChannelNoList on each call.
        /// </summary>
        internal static ChannelListProperties<DPSSafety> ChannelProperties;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DPSSafety Slot(string slotNameList)
        {
            string errorMessage = "";
            try
            {
                CardChecker.CheckResourceParse();
                // Fills the shared static ChannelProperties. Every DPSSafety instance works on the
                // most recent slot selection, not on the one it was created from.
                SlotParse<DPSSafety>.ParseSlot(slotNameList, CardInitializer.Cards, ref ChannelProperties, ref errorMessage);
                ChannelProperties.ObjChannels = new DPSSafety();
                return ChannelProperties.ObjChannels;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and null is returned, so a call chained on the
                // result of Slot would then throw NullReferenceException.
                ErrorLog.ReportStackTrace(ex);
                return null;
            }
        }

        #endregion

        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShutDown(List<int> shutDownValues)
        {
            try
            {
                // First pass: widens each card's 8-bit mask so that a merged master channel brings
                // the positions after it along. The caller's list is changed in place. Because
                // shutDownValues[i] is reread for every j, positions added here are checked again
                // on later iterations.
                for (int i = 0; i < shutDownValues.Count; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        if ((BitExtensions.ExtractBits(shutDownValues[i], j, j)) == 1)
                        {
                            // The key is the slot name, a colon and the channel number, which is
                            // the form looked up in the merger master lists.
                            string channelKey = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelProperties.HandleList[i])+":"+j.ToString();
                            if ((CardInitializer.ChannelProperties.Merger2MasterChannel.Count) > 0)
                                if (CardInitializer.ChannelProperties.Merger2MasterChannel.IndexOf(channelKey) > -1)
                                {
                                // Two-way merge adds position j+1. Example: mask 0x01 with channel
                                // 0 listed as a two-way master becomes 0x03.
                                List<int> contents = new List<int>();
                                contents.Add(j + 1);
                                shutDownValues[i] = BitExtensions.SetBits(shutDownValues[i], contents);
                                }
                            if ((CardInitializer.ChannelProperties.Merger4MasterChannel.Count) > 0)
                                if (CardInitializer.ChannelProperties.Merger4MasterChannel.IndexOf(channelKey) > -1)
                                {
                                // Four-way merge adds positions j+1 to j+3. Example: a master at 4
                                // turns 0x10 into 0xF0. Positions above 7 are never read by the
                                // loops here, which stop at bit 7.
                                List<int> contents = new List<int>();
                                contents.Add(j + 1);
                                contents.Add(j + 2);
                                contents.Add(j + 3);
                                shutDownValues[i] = BitExtensions.SetBits(shutDownValues[i], contents);
                                }
                        }
                    }
                }

                ArrayList results, arguments;
                results = new ArrayList();
                arguments = new ArrayList();
                // Every dispatch below receives the whole widened list, not only the entries for
                // its own group's handles.
                arguments.Add(shutDownValues);

                ChannelProperties.ChannelNoList = new List<List<int>>();

                // Handles are grouped by hardware version. Both dictionaries get their keys at the
                // same step: one holds the handles, the other holds each handle's set channel
                // numbers in the same order. Example: handles A(v1), B(v2), C(v1) with masks 0x03,
                // 0x00, 0x80 give v1 → [A, C] with [[0,1],[7]] and v2 → [B] with [[]].
                Dictionary<int, List<int>> dicHandleHardVersionList = new Dictionary<int, List<int>>();
                Dictionary<int, List<List<int>>> dicHandleChannelList = new Dictionary<int, List<List<int>>>();
                for (int i = 0; i < ChannelProperties.HandleList.Count; i++)
                {
                    // Each handle in ChannelProperties.HandleList is expected to be present in the
                    // card table. shutDownValues is read by the same index, so it needs at least one
                    // entry per selected handle.
                    int index = CardInitializer.Cards.handleList.IndexOf((uint)ChannelProperties.HandleList[i]);
                    int hardwareVersion = CardInitializer.Cards.intHardwareVersionList[index];
                    List<int> channelList = new List<int>();
                    int shutDownValue = shutDownValues[i];
                    for (int j = 0; j < 8; j++)
                    {
                        if (((shutDownValue >> j) & 1) == 1)
                        {
                            channelList.Add(j);
                        }
                    }
                    if (!dicHandleHardVersionList.ContainsKey(hardwareVersion))
                    {
                        dicHandleHardVersionList.Add(hardwareVersion, new List<int>());
                        dicHandleChannelList.Add(hardwareVersion, new List<List<int>>());
                    }
                    dicHandleHardVersionList[hardwareVersion].Add(ChannelProperties.HandleList[i]);
                    dicHandleChannelList[hardwareVersion].Add(channelList);
                }

                // One dispatch per hardware version. ElementAt(j) on both dictionaries pairs a
                // group's handles with its channel lists. The current index holds the version
                // during the call and is reset to -1 afterward.
                for (int j = 0; j < dicHandleHardVersionList.Count; j++)
                {
                    ChannelMeterState.SetCurrentIndex(dicHandleHardVersionList.ElementAt(j).Key);
                    FunctionDispatcher.DispatchFunction(dicHandleHardVersionList.ElementAt(j).Value, dicHandleChannelList.ElementAt(j).Value, dicHandleHardVersionList.ElementAt(j).Value.Count, SmuCommand.ShutDown, arguments, ref results, false);
                    ChannelMeterState.SetCurrentIndex(-1);
                }
                // After dispatch every merger table is emptied, so later ShutDown calls no longer
                // add positions for channels merged before this call.
                if (CardInitializer.ChannelProperties.Merger2MasterChannel != null)
                {
                    CardInitializer.ChannelProperties.Merger2MasterChannel.Clear();
                }
                if(CardInitializer.ChannelProperties.Merger2MasterPins != null)
                {
                CardInitializer.ChannelProperties.Merger2MasterPins.Clear();
                }
                if(CardInitializer.ChannelProperties.Merger2SlaveChannel != null)
                {
                CardInitializer.ChannelProperties.Merger2SlaveChannel.Clear();
                }
                if(CardInitializer.ChannelProperties.Merger2Slavevalue != null)
                {
                    CardInitializer.ChannelProperties.Merger2Slavevalue.Clear(); 
                }
                if (CardInitializer.ChannelProperties.Merger4MasterChannel != null)
                {
                    CardInitializer.ChannelProperties.Merger4MasterChannel.Clear();
                }
                if (CardInitializer.ChannelProperties.Merger4MasterPins != null)
                {
                    CardInitializer.ChannelProperties.Merger4MasterPins.Clear();
                }
                if (CardInitializer.ChannelProperties.Merger4SlaveChannel != null)
                {
                    CardInitializer.ChannelProperties.Merger4SlaveChannel.Clear();
                }
                if (CardInitializer.ChannelProperties.Merger4Slavevalue != null)
                {
                    CardInitializer.ChannelProperties.Merger4Slavevalue.Clear();
                }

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

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AlarmCheck(out string temperatureReport,out bool AlarmFlag)
        {
            temperatureReport = "";
            AlarmFlag = false;
            try
            {
                ArrayList results = new ArrayList();
                ArrayList arguments = new ArrayList();
                // Each selected card is queried on all eight channels, 0 to 7.
                ChannelProperties.ChannelNoList = new List<List<int>>();
                for (int i = 0; i < ChannelProperties.HandleList.Count; i++)
                {
                    ChannelProperties.ChannelNoList.Add(new List<int>());
                    for (int j = 0; j < 8; j++)
                    {
                        ChannelProperties.ChannelNoList[i].Add(j);
                    }
                }
                FunctionDispatcher.DispatchFunction(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, ChannelProperties.CardCount, SmuCommand.DPSBoardReadAndClearAlarm, arguments, ref results, false);
                bool isAlarm = false;
                // results[0] holds one list of alarm words per card, matched by position to
                // HandleList, so alarmList[i] belongs to HandleList[i].
                List<List<int>> alarmList = (List<List<int>>)results[0];
                List<string> alarmInfo = new List<string>();
                for (int i = 0; i < alarmList.Count; ++i)
                {
                    string slotName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelProperties.HandleList[i]);
                    List<int> channelAlarms = alarmList[i];
                    for (int s = 0; s < channelAlarms.Count; s++)
                    {
                        // The status bits are tested for being clear. A cleared bit 15 gives the
                        // "alarmed" line, a cleared bit 14 gives the "alarmming" line, and one
                        // channel can give both. Example: 0xC000 gives neither line, and 0x4000
                        // gives only the "alarmed" line.
                        if ((channelAlarms[s] & 0x8000) == 0)
                        {
                            alarmInfo.Add(string.Format("Warning : DPS {0} channel {1} temperature alarmed", slotName, s));
                            isAlarm = true;
                        }
                        if ((channelAlarms[s] & 0x4000) == 0)
                        {
                            alarmInfo.Add(string.Format("Warning : DPS {0} channel {1} temperature is alarmming", slotName, s));
                            isAlarm = true;
                        }
                    }
                }
                // AlarmFlag carries whether any alarm was found. The return value is true in both
                // cases and is false only when an exception other than SITEException is caught.
                AlarmFlag = isAlarm;
                temperatureReport = string.Join("\n", alarmInfo);
                if (!isAlarm)
                {
                    return true;
                }
                // When an alarm is present, the report is written to the error log and to the
                // general log before returning.
                LogHelper.WriteError(temperatureReport);
                LogHelper.WriteLog(temperatureReport);
                LogHelper.WriteLog(string.Join("\n", alarmInfo));
                return true;
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return false;
            }
        }
        #endregion
    }
}
