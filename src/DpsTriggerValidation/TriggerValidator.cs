/*
 * Checks the state of trigger lanes on one or more instrument cards by reading per-lane register
 * bit fields through card handles, and reports any problem to the error log instead of returning a
 * value. Lanes are passed as parallel lists: handleList[i] is a card and triggerLaneNumberList[i]
 * holds that card's lane numbers, so every nested result read back is indexed [i][j] in the same
 * shape. Each lane is named "slot.lane", and a name-to-lane dictionary is searched backwards to
 * turn that name into the keys shown in messages. WaitForCaptureDone ties the checks together: it
 * calls CheckTriggerCaptureBusy on each pass, then compares captured counts with an expected total
 * until they match, overshoot or time out. Every method rethrows SITEException, and logs and
 * swallows any other exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DpsCardInitialization;
using ErrorHandler.Models;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Ins.Resources;

namespace DpsTriggerValidation
{
    /// <summary>
    /// Holds only static checks and keeps no state between calls beyond the capture-count cap
    /// below.
    /// </summary>
    internal class TriggerValidator
    {
        /// <summary>
        /// Upper bound on samples per lane, applied both to requested sample sizes (valid range 1
        /// to 262144) and to captured counts supplied after a capture.
        /// </summary>
        private const int TriggerCaptureCountMax = 262144;

        /// <summary>
        /// Check SetCaptureForce
        /// </summary>
        /// <param name="handleList"></param>
        /// <param name="triggerLaneNumberList"></param>
        internal static void CheckTriggerModesEnabled(List<int> handleList, List<List<int>> triggerLaneNumberList, Dictionary<string, string> dicChannelNameLookupTriggerLaneName)
        {
            // Reports every listed lane whose bit at 1536 reads 1; the report key is the calling
            // method's name, taken from stack frame 1, so the message is attributed to whoever
            // invoked this check.
            try
            {
                bool bHasEnabledLane = false;
                List<string> listErrorMessageCombine = new List<string>();
                List<List<int>> listLaneEnableBits;
                // ReadBitFields fills one list per handle with one value per lane number, in the
                // same order as triggerLaneNumberList, which is why [i][j] indexes the results,
                // the handles and the lane numbers together.
                RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1536, out listLaneEnableBits, true);
                for (int i = 0; i < listLaneEnableBits.Count; i++)
                {
                    // The slot name becomes the prefix of the "slot.lane" string that the
                    // dictionary values are matched against.
                    string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                    for (int j = 0; j < listLaneEnableBits[i].Count; j++)
                    {
                        string strChannelName = String.Format("{0}.{1}", strInstrName, triggerLaneNumberList[i][j]);

                        if (listLaneEnableBits[i][j] == 1)
                        {
                            bHasEnabledLane = true;
                            // Reverse lookup: every key whose value equals the "slot.lane" name is
                            // collected, so two keys mapped to the same lane appear together as
                            // "A,B", and a lane that no key maps to adds an empty string.
                            List<string> listJustForError = (from c in dicChannelNameLookupTriggerLaneName where c.Value == strChannelName select c.Key).ToList();
                            listErrorMessageCombine.Add(string.Join(",", listJustForError));
                        }
                    }
                }
                if (bHasEnabledLane)
                {
                    string strJustForError = String.Join("", listErrorMessageCombine) + " need to set to the disable mode first.";
                    Diagnostics.ErrorLog.ReportStringPair(new StackTrace(true).GetFrame(1).GetMethod().Name, strJustForError);
                }
            }
            catch (SITEException)
            {
                // SITEException passes to the caller unchanged; any other exception is logged with
                // its stack trace, and the check then returns normally.
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Connect Bits
        /// </summary>
        /// <param name="handleList"></param>
        /// <param name="triggerLaneNumber"></param>
        internal static void CheckChannelsAssignedToLanes(List<int> handleList, int triggerLaneNumber)
        {
            // Unlike the list-based checks, this reads the whole register at 1536 for each card
            // and tests one bit: for triggerLaneNumber 3 the test is (value >> 3) & 1, so a
            // register value of 8 marks lane 3 as set.
            try
            {
                bool bIsConnect = false;
                Dictionary<string, List<string>> dicConn = new Dictionary<string, List<string>>();
                for (int i = 0; i < handleList.Count; i++)
                {
                    Int32 intRegValue;
                    HardwareAccess.RegisterAccessor.ReadRegister(handleList[i], 1536, out intRegValue);
                    if (((intRegValue >> triggerLaneNumber) & 1) != 0)
                    {
                        bIsConnect = true;
                        string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                        List<string> listPins = new List<string>();
                        // Eight registers starting at 2304 and spaced 4 apart (2304, 2308, ...,
                        // 2332) are read for channels 0 to 7, and each channel whose register
                        // equals the lane number is listed as assigned to that lane.
                        for (int j = 0; j < 8; j++)
                        {
                            Int32 intTriggerLaneValue;
                            HardwareAccess.RegisterAccessor.ReadRegister(handleList[i], 2304 + j * 4, out intTriggerLaneValue);
                            if (intTriggerLaneValue == triggerLaneNumber)
                                listPins.Add(String.Format("{0}.{1}", strInstrName, j));
                        }
                        // Keys are "slot.lane"; if two handles resolve to the same slot name, Add
                        // throws and the general catch logs the exception in place of this report.
                        dicConn.Add(String.Format("{0}.{1}", strInstrName, triggerLaneNumber), listPins);
                    }
                }
                if (bIsConnect)
                {
                    List<string> listSlotAndCh = new List<string>();
                    List<string> listChnnelList = new List<string>();
                    foreach (var item in dicConn)
                    {
                        listSlotAndCh.Add(item.Key);
                        listChnnelList.Add(String.Format("Channel list {0} asssigned to trigger lane {1}.", String.Join(",", item.Value), item.Key));
                    }
                    // One message covers all cards: first the flagged lane names, then one
                    // sentence per lane listing the channels assigned to it.
                    string strMessage = string.Format("Trigger lane {0}  must be in the disable state.The corresponding relationship between trigger lane and channel is as follows: {1}", String.Join(",", listSlotAndCh), String.Join(",", listChnnelList));
                    Diagnostics.ErrorLog.ReportStringPair(new StackTrace(true).GetFrame(1).GetMethod().Name, strMessage);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Pass Channel and sample value
        /// </summary>
        /// <param name="dicChannelNameLookupSampleCount"></param>
        internal static void CheckSampleSizeRange(Dictionary<string, int> dicChannelNameLookupSampleCount)
        {
            try
            {
                // Accepts counts from 1 to TriggerCaptureCountMax inclusive; 0, any negative value
                // and 262145 are all collected, with the channel list and the value list kept in
                // the same order.
                bool bIsSampleValueOutOfRange = false;

                List<string> listOutOfRangeChannel = new List<string>(); ;
                List<int> listOutOfRangeSample = new List<int>();

                foreach (var item in dicChannelNameLookupSampleCount)
                {
                    if (item.Value <= 0 || item.Value > TriggerCaptureCountMax)
                    {
                        bIsSampleValueOutOfRange = true;
                        listOutOfRangeChannel.Add(item.Key);
                        listOutOfRangeSample.Add(item.Value);
                    }
                }

                if (bIsSampleValueOutOfRange)
                {
                    string strMessage = string.Format("The sample size of the channels are out of range. The legal range is from 1 to {0}. Reference out of range channels and values : channels {1} corresponding sampe values are {2}", TriggerCaptureCountMax, String.Join("", listOutOfRangeChannel), String.Join(",", listOutOfRangeSample));
                    // Unlike the stack-based checks, this one reports under a fixed key, so the
                    // caller's name does not appear.
                    Diagnostics.ErrorLog.ReportStringPair("Check DPS Trigger Sample Size", strMessage);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// CheckQueueIsBusy
        /// </summary>
        /// <param name="handleList"></param>
        /// <param name="triggerLaneNumberList"></param>
        internal static void CheckTriggerCaptureBusy(List<int> handleList, List<List<int>> triggerLaneNumberList, Dictionary<string, string> dicChannelNameLookupTriggerLaneName, double timeout_s)
        {
            try
            {
                // Polls until no listed lane is busy or the timeout passes; the do-while always
                // makes at least one read.
                bool bIsQueueBusy = false;
                List<string> listTriggerBusyChannel = new List<string>();
                // The timeout is scaled to microseconds because the timer is polled with
                // IsTimeOut_us; 0.5 s becomes 500000.
                SiteTimer.TimerOut timerOut = new SiteTimer.TimerOut(timeout_s * 1000000);
                do
                {
                    // The list is rebuilt on each pass, so the final report names only the lanes
                    // still busy on the last read.
                    listTriggerBusyChannel = new List<string>();
                    List<List<int>> allChannelQueueCount;
                    RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1536, out allChannelQueueCount, true);
                    List<List<int>> allChannelTriggerCount;
                    RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1548, out allChannelTriggerCount, true);
                    bIsQueueBusy = false;
                    for (int i = 0; i < handleList.Count; i++)
                    {
                        string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                        for (int j = 0; j < triggerLaneNumberList[i].Count; j++)
                        {
                            string strChannelName = String.Format("{0}.{1}", strInstrName, triggerLaneNumberList[i][j]);
                            // A lane counts as busy when its bit at 1536 is 1 and its bit at 1548
                            // is still 0; any other combination clears that lane for this pass.
                            if ((allChannelQueueCount[i][j] == 1) && (allChannelTriggerCount[i][j] == 0))
                            {
                                bIsQueueBusy = true;
                                List<string> listJustForError = (from c in dicChannelNameLookupTriggerLaneName where c.Value == strChannelName select c.Key).ToList();
                                listTriggerBusyChannel.Add(string.Join(",", listJustForError));
                            }
                        }
                    }
                }
                while (bIsQueueBusy && !timerOut.IsTimeOut_us());
                timerOut.Close();

                // Still true here only if the last pass found a busy lane, meaning the loop ended
                // on the timer.
                if (bIsQueueBusy)
                {
                    string strMessage = String.Join("", listTriggerBusyChannel) + " trigger capture is busy.";
                    Diagnostics.ErrorLog.ReportStringPair(new StackTrace(true).GetFrame(1).GetMethod().Name, strMessage);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Mirror of CheckTriggerModesEnabled: here a bit at 1536 reading 0 is the error, and each
        /// such lane's keys are gathered through the same reverse lookup.
        /// </summary>
        internal static void CheckTriggerModesDisabled(List<int> handleList, List<List<int>> triggerLaneNumberList, Dictionary<string, string> dicChannelNameLookupTriggerLaneName)
        {
            try
            {
                bool bIsTriggerModeError = false;
                List<string> listErrorMessageCombine = new List<string>();
                List<List<int>> listLaneEnableBits;
                RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1536, out listLaneEnableBits, true);
                for (int i = 0; i < listLaneEnableBits.Count; i++)
                {
                    string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                    for (int j = 0; j < listLaneEnableBits[i].Count; j++)
                    {
                        string strChannelName = String.Format("{0}.{1}", strInstrName, triggerLaneNumberList[i][j]);

                        if (listLaneEnableBits[i][j] == 0)
                        {
                            bIsTriggerModeError = true;
                            List<string> listJustForError = (from c in dicChannelNameLookupTriggerLaneName where c.Value == strChannelName select c.Key).ToList();
                            listErrorMessageCombine.Add(string.Join(",", listJustForError));
                        }
                    }
                }
                if (bIsTriggerModeError)
                {
                    string strJustForError = "Channel " + String.Join("", listErrorMessageCombine) + " get trigger data, but the trigger mode is disable.Please use the Dps.Pins(PinList).HWn() or Dps.Pins(PinList).SW() to select the trigger source and at the same time to enable the Dps8 trigger function.";
                    Diagnostics.ErrorLog.ReportStringPair(new StackTrace(true).GetFrame(1).GetMethod().Name, strJustForError);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// GetResultOfTheTriggerMode
        /// </summary>
        /// <param name="handleList"></param>
        /// <param name="triggerLaneNumberList"></param>
        /// <param name="triggerCapturedCountList"></param>
        internal static void CheckSampleCountLimit(List<int> handleList, List<List<int>> triggerLaneNumberList, Dictionary<string, string> dicChannelNameLookupTriggerLaneName, List<List<int>> triggerCapturedCountList)
        {
            // Checks counts the caller supplies, not ones read here, against the cap; the test is
            // strictly greater than, so exactly 262144 passes and 262145 is reported.
            try
            {
                bool bIsTriggerCountError = false;
                Dictionary<string, List<string>> dicConn = new Dictionary<string, List<string>>();
                List<int> listTriggerCount = new List<int>();
                for (int i = 0; i < handleList.Count; i++)
                {
                    string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                    for (int j = 0; j < triggerLaneNumberList[i].Count; j++)
                    {
                        string strChannelName = String.Format("{0}.{1}", strInstrName, triggerLaneNumberList[i][j]);
                        if (triggerCapturedCountList[i][j] > TriggerCaptureCountMax)
                        {
                            bIsTriggerCountError = true;
                            List<string> listJustForError = (from c in dicChannelNameLookupTriggerLaneName where c.Value == strChannelName select c.Key).ToList();
                            dicConn.Add(strChannelName, listJustForError);
                            listTriggerCount.Add(triggerCapturedCountList[i][j]);
                        }
                    }
                }
                if (bIsTriggerCountError)
                {
                    // Only the offending counts, comma-joined, fill the resource format string,
                    // and the report uses a fixed key.
                    Diagnostics.ErrorLog.ReportStringPair("GetResultOfTheTriggerMode", string.Format(ErrorMessages.GetResultSampleSizeOutOfRange(), String.Join(",", listTriggerCount)));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// NoInlining keeps this method as a separate frame on the stack, which the StackTrace
        /// lookups in the checks it calls depend on when they take their caller's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WaitForCaptureDone(List<int> handleList, List<List<int>> triggerLaneNumberList, Dictionary<string, string> dicChannelNameLookupTriggerLaneName, int expectTriggerCount, double timeout_s)
        {
            try
            {
                // This timer and CheckTriggerCaptureBusy's are both built with timeout_s * 1000000
                // and polled with IsTimeOut_us, so both wait timeout_s seconds.
                SiteTimer.TimerOut stopWatch = new SiteTimer.TimerOut(timeout_s * 1000000);
                // Restart makes the deadline count from this point.
                stopWatch.Restart();

                bool bIsTimeOut = false;
                Dictionary<string, int> dicConn = new Dictionary<string, int>();
                Dictionary<string, int> errDicCapExcessExpect = new Dictionary<string, int>();
                Dictionary<string, int> errDicCapShortOfExpect = new Dictionary<string, int>(); ;

                bool bIsShortOfExpectCount = false;
                bool bIsCapExceessExpect = false;

                List<List<int>> listInputTriggerCount;
                // Field 1592 is read once, before polling, and acts as a per-lane multiplier: each
                // lane's target is that value times expectTriggerCount.
                RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1592, out listInputTriggerCount, false);

                do
                {
                    bIsShortOfExpectCount = false;
                    bIsCapExceessExpect = false;
                    dicConn = new Dictionary<string, int>();
                    errDicCapExcessExpect = new Dictionary<string, int>();
                    errDicCapShortOfExpect = new Dictionary<string, int>();
                    // Each pass first waits on the busy condition with its own timeout_s budget,
                    // so a single pass can take up to timeout_s before the counts at 1628 are
                    // read, and the whole call can run past timeout_s.
                    CheckTriggerCaptureBusy(handleList, triggerLaneNumberList, dicChannelNameLookupTriggerLaneName, timeout_s);
                    List<List<int>> allChannelCapCount;
                    RegisterBitAccess.RegisterBitOperations.ReadBitFields(handleList, triggerLaneNumberList, 1628, out allChannelCapCount, false);
                    for (int i = 0; i < handleList.Count; i++)
                    {
                        string strInstrName = CardInitializer.Cards.FindtheSlotNameByHandle((uint)handleList[i]);
                        for (int j = 0; j < triggerLaneNumberList[i].Count; j++)
                        {
                            string strChannelSlotName = string.Format("{0}.{1}", strInstrName, triggerLaneNumberList[i][j]);
                            // Worked example: a multiplier of 2 and expectTriggerCount 5 give a
                            // target of 10; a reading of 10 is done, 12 is excess and 7 is short.
                            if (allChannelCapCount[i][j] == listInputTriggerCount[i][j] * expectTriggerCount)
                            {
                                dicConn.Add(strChannelSlotName, allChannelCapCount[i][j]);
                            }
                            else if (allChannelCapCount[i][j] > listInputTriggerCount[i][j] * expectTriggerCount)
                            {
                                bIsCapExceessExpect = true;
                                errDicCapExcessExpect.Add(strChannelSlotName, allChannelCapCount[i][j]);
                            }
                            else
                            {
                                bIsShortOfExpectCount = true;
                                errDicCapShortOfExpect.Add(strChannelSlotName, allChannelCapCount[i][j]);
                            }
                        }
                    }
                    // Excess is checked first and ends polling at once, so a pass with both an
                    // excess lane and a short lane reports excess, not timeout.
                    if (bIsCapExceessExpect)
                        break;
                    // continue in a do-while jumps to the while test, where bIsTimeOut is still
                    // false, so a short lane before the deadline starts another pass.
                    if (bIsShortOfExpectCount == true)
                    {
                        if (stopWatch.IsTimeOut_us())
                            bIsTimeOut = true;
                        else
                            continue;
                    }
                    // Reached when every lane matched, or when the deadline has just passed and
                    // bIsTimeOut is set.
                    break;
                } while (!bIsTimeOut);

                stopWatch.Close();

                // At most one of the two reports fires, because the excess case breaks out before
                // the timeout flag can be set.
                if (bIsCapExceessExpect)
                {
                    string strMessage = string.Format("Trigger count is out of except trigger count.");
                    Diagnostics.ErrorLog.ReportStringPair("WaitForCaptureDone", strMessage);
                }

                if (bIsTimeOut)
                {
                    string strMessage = string.Format("Trigger capture is time out.");
                    Diagnostics.ErrorLog.ReportStringPair("WaitForCaptureDone", strMessage);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);
            }

        }
    }
}
