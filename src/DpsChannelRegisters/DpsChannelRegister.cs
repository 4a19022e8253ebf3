/*
 * Reads and writes bit fields of a DPS channel sub register on every channel listed in
 * ChannelMeterState, visiting each group's handle and each meter value in that group in order
 * through DpsSubRegisterFunction. Writes build the new word from a fresh read or from a
 * caller-supplied base value and replace only bits startBit..endBit. Reads return the extracted
 * field per channel, as one list per group. CheckReadReady waits on each group's read FIFO and
 * collects a message for every card that timed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ins.Models;
using DpsCardInitialization;
using ChannelMeter;
using Utilities;
using Diagnostics;
using CardReadiness;
using Device.Peripherals;
using Ins.Resources;
using SubRegisterAccess;


namespace DpsChannelRegisters
{
    /// <summary>
    /// DPS channel sub register access api
    /// </summary>
    internal class DpsChannelRegister
    {
        #region IS register access interface
        /// <summary>
        /// Writes one shared value into the field startBit..endBit of the sub register at
        /// regAddress on every channel of every group; returns 0 when the loops finish and -1 when
        /// a non-SITE exception was logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int WriteBitRangeParallel(uint regAddress, int endBit, int startBit, int value, bool hasReset = false,
            int originalValue = 0, BoardDevice device = BoardDevice.AD5560, bool parallel = true)
        {
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                    {
                        int registerValue = 0;
                        int readValue = 0;
                        // With hasReset the current content is read back per channel, so bits
                        // outside the field keep their values; otherwise every channel starts from
                        // originalValue and its other bits are overwritten with it.
                        if (hasReset)
                        {
                            DpsSubRegisterFunction.ReadSubRegister(ChannelMeterState.GetHandles()[selcnt],
                                ChannelMeterState.GetMeterValues()[selcnt][i], (int)regAddress, out registerValue, true);
                            readValue = registerValue;
                        }
                        else
                        {
                            registerValue = originalValue;
                        }
                        // Field width counts both ends: endBit 6 and startBit 4 give 3 bits.
                        int bitNum = endBit - startBit + 1;
                        if (bitNum < 1)
                        {
                            ErrorLog.ReportStringPair("Dps8.DpsChannelSubRegister.Write",
                                string.Format(ErrorMessages.OutOfRange(), bitNum, "", "bit length", 1, "", 16, ""));
                        }
                        else if (bitNum == 16)
                        {
                            // A width of 16 replaces the whole register with value, so startBit
                            // plays no part.
                            registerValue = value;
                        }
                        else
                        {
                            // Copies bit j of value into register bit startBit+j one bit at a
                            // time; e.g. startBit 4, width 3, value 5 (binary 101) sets bit 4,
                            // clears bit 5 and sets bit 6, leaving the other bits unchanged.
                            for (int j = 0; j < bitNum; ++j)
                            {
                                registerValue = ((value >> j) & 1) == 0 ? BitExtensions.ClearBits(registerValue,
                                    new List<int> { (startBit + j) }) : BitExtensions.SetBits(registerValue,
                                    new List<int> { (startBit + j) });
                            }//for
                        }//else
                        // Skips the write when the read-back shows the register already holds the
                        // new word; without hasReset there is nothing to compare with, so it
                        // always writes.
                        if (!hasReset || registerValue != readValue)
                            DpsSubRegisterFunction.WriteSubRegister(ChannelMeterState.GetHandles()[selcnt],
                                ChannelMeterState.GetMeterValues()[selcnt][i], (int)regAddress, registerValue, true);

                    }//for
                }//for
                return 0;
            }
            catch (ErrorHandler.Models.SITEException)
            {
                // SITEException reaches the caller unchanged; every other exception is logged
                // below and reported as -1.
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }


        /// <summary>
        /// Same field write as WriteBitRangeParallel, but each channel gets its own value from
        /// values[group][position in group]; values needs at least as many rows and entries as
        /// ChannelMeterState has groups and meter values, or the indexer throws and -1 is returned
        /// after earlier channels were already written. It writes even when the word is unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int WriteBitRangeValues(uint regAddress, int endBit, int startBit, List<List<int>> values,
            bool hasReset = false, int originalValue = 0, BoardDevice device = BoardDevice.AD5560, bool parallel = true)
        {
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                    {
                        int registerValue = 0;
                        if (hasReset)
                        {
                            DpsSubRegisterFunction.ReadSubRegister(ChannelMeterState.GetHandles()[selcnt],
                                ChannelMeterState.GetMeterValues()[selcnt][i], (int)regAddress, out registerValue, true);
                        }
                        else
                        {
                            registerValue = originalValue;
                        }
                        int bitNum = endBit - startBit + 1;
                        if (bitNum < 1)
                        {
                            ErrorLog.ReportStringPair("Dps8.DpsChannelSubRegister.Write",
                                string.Format(ErrorMessages.OutOfRange(), bitNum, "", "bit length", 1, "", 16, ""));
                        }
                        else if (bitNum == 16)
                        {
                            registerValue = values[selcnt][i];
                        }
                        else
                        {
                            for (int j = 0; j < bitNum; ++j)
                            {
                                registerValue = ((values[selcnt][i] >> j) & 1) == 0 ? BitExtensions.ClearBits(registerValue,
                                    new List<int> { (startBit + j) }) : BitExtensions.SetBits(registerValue,
                                    new List<int> { (startBit + j) });
                            }
                        }
                        DpsSubRegisterFunction.WriteSubRegister(ChannelMeterState.GetHandles()[selcnt],
                            ChannelMeterState.GetMeterValues()[selcnt][i], (int)regAddress, registerValue, true);

                    }//for
                }//for
                return 0;
            }
            catch (ErrorHandler.Models.SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }


        /// <summary>
        /// Reads the sub register at regAddress on each channel and stores what
        /// BitExtensions.ExtractBits returns for endBit..startBit, one inner list per group in
        /// meter-value order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int ReadBitRangeValues(uint regAddress, int endBit, int startBit, out List<List<int>> outBits,
            BoardDevice device = BoardDevice.AD5560, bool hasReset = true)
        {
            // outBits is assigned before the try so the out parameter holds a list even on -1,
            // possibly with only the groups read so far.
            outBits = new List<List<int>>();
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    outBits.Add(new List<int>());
                    for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                    {
                        // Only AD5560 is read; for any other device each group still gets an inner
                        // list, but it stays empty and 0 is returned.
                        if (device == BoardDevice.AD5560)
                        {
                            int value = 0;
                            DpsSubRegisterFunction.ReadSubRegister(ChannelMeterState.GetHandles()[selcnt],
                                ChannelMeterState.GetMeterValues()[selcnt][i], (int)regAddress, out value, true);
                            outBits[selcnt].Add(BitExtensions.ExtractBits(value, endBit, startBit));
                        }
                    }
                }
                return 0;
            }
            catch (ErrorHandler.Models.SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns true only if each group's handle reports its read FIFO ready for reg within
        /// timeoutMs; each timeout adds one line naming the card's slot, and the lines are joined
        /// with newlines into reason. Exceptions are not caught here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckReadReady(BoardDevice reg, int timeoutMs, out string reason)
        {
            reason = "";
            bool isReady = true;
            List<string> reasons = new List<string>();
            for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
            {
                if (!FifoWaiter.WaitReadFifoReady(ChannelMeterState.GetHandles()[selcnt], reg, timeoutMs))
                {
                    isReady = false;
                    reasons.Add("Card " + CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[selcnt]) +
                        " check read ready timout.");
                }
            }
            if (!isReady) reason = string.Join("\n", reasons);
            return isReady;
        }
        #endregion
    } //class DpsChannelRegister
} //DpsChannelRegisters
