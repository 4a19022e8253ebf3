/*
 * Reads and writes whole 32-bit words and per-channel bits of GT registers for the handles and
 * channel numbers held in ChannelMeterState, calling GT.RegisterRead and GT.RegisterWrite with one
 * handle, one address and one word per call. Each meter value is used as a channel number: either
 * as a bit position within a shared word or as an offset that selects a per-channel or per-pair
 * word address. Write methods either read the register first to keep other bits or start from a
 * supplied value, then set or clear the bits of the listed channels. Non-SITE exceptions are
 * logged, and the int methods then return -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ins.Models;
using Ins.GtPhy;
using ChannelMeter;
using Utilities;
using Diagnostics;
using CardReadiness;
using Device.Peripherals;
using Device.PinRouting;
using ModeDefinitions;


namespace RegisterBitAccess
{
    /// <summary>
    /// Holds no state of its own; every call reads the current groups, handles and meter values
    /// from ChannelMeterState.
    /// </summary>
    internal class RegisterBitCodec
    {

        #region GT register access interface
        /// <summary>
        /// register write with shift mask mode
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int WriteRegisterBits(uint regAddress, int data, bool hasReset = true, bool parallel = false,
            int originalValue = 0, List<List<int>> bits = null)
        {
            // For each group, builds one word and writes it to regAddress on that group's handle;
            // unless parallel, each channel number in the group names a bit, cleared when its
            // value is 0 and set for any other value, the value coming from data or, when bits is
            // given, from bits[group][position].
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    UInt32[] handles = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                    UInt32[] wordCounts = new UInt32[1] { 1 };
                    UInt32[] addresses = new UInt32[1] { regAddress };
                    int registerValue = 0;
                    if (!parallel)
                    {
                        // hasReset reads the register first so bits of unlisted channels are kept;
                        // the read overwrites originalValue, so each group starts from its own
                        // register content, while without it every group starts from the same
                        // originalValue.
                        if (hasReset)
                        {
                            List<UInt32> words = new List<UInt32>();
                            List<List<UInt32>> readBack = new List<List<UInt32>>();
                            words.Add(0);
                            readBack.Add(words);
                            GT.RegisterRead(handles, 1, addresses, wordCounts, ref readBack);
                            originalValue = (int)readBack[0][0];
                        }
                        registerValue = originalValue;
                        // E.g. base 0, channel numbers 1 and 3, data 1: bit 1 and then bit 3 are
                        // set, giving 10 (binary 1010), written once for the group.
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            List<int> bit = new List<int> { ChannelMeterState.GetMeterValues()[selcnt][i] };
                            int bWrite = (bits == null) ? data : bits[selcnt][i];
                            switch (bWrite)
                            {
                                case 0:
                                    registerValue = BitExtensions.ClearBits(registerValue, bit);
                                    break;
                                default:
                                    registerValue = BitExtensions.SetBits(registerValue, bit);
                                    break;
                            } //switch
                        }
                    }
                    else
                    {
                        // In parallel mode data becomes the complete word for every group's
                        // register, with no read and no per-channel bits.
                        registerValue = data;
                    }
                    List<UInt32> writeValue = new List<UInt32>();
                    List<List<UInt32>> writeList = new List<List<UInt32>>();
                    writeValue.Add((uint)registerValue);
                    writeList.Add(writeValue);
                    GT.RegisterWrite(handles, 1, addresses, wordCounts, writeList);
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
        /// reg read with mask shift mode
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int ReadRegisterBits(uint regAddress, out List<List<int>> outBits, AccessMode mode)
        {
            outBits = new List<List<int>>();
            // Returns one inner list per group with one entry per channel number in that group;
            // what an entry holds depends on mode and on regAddress.
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    // For address 512 the method first waits up to 200 ms for the ADCCNV read FIFO
                    // on the group's handle; the read below runs whatever that wait returns.
                    if (regAddress == 512)
                    {
                        FifoWaiter.WaitReadFifoReady(ChannelMeterState.GetHandles()[selcnt], BoardDevice.ADCCNV, 200);
                    }

                    outBits.Add(new List<int>());

                    if (mode != AccessMode.Parallel)
                    {
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            int bit = ChannelMeterState.GetMeterValues()[selcnt][i];
                            uint address = 0;
                            // PerChannel gives each channel its own word 4 address units apart, so
                            // channel 3 reads regAddress+12.
                            if (mode == AccessMode.PerChannel)
                            {
                                address = regAddress + (uint)(4 * bit);
                            }
                            else if (mode == AccessMode.PerChannelPair)
                            {
                                // For 768 the word address is the channel's first PinRouting
                                // entry; for other addresses two neighbouring channels share one
                                // word, e.g. channels 4 and 5 both read regAddress+8.
                                if (regAddress == 768)
                                    address = (uint)PinMappings.PinRouting[bit][0];
                                else
                                    address = regAddress + 4u * ((uint)bit / 2u);
                            }
                            else
                            {
                                // Any other non-parallel mode reads the same word at regAddress
                                // once per channel and returns the full word each time.
                                address = regAddress;
                            }
                            UInt32[] handles = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                            UInt32[] wordCounts = new UInt32[1] { 1 };
                            UInt32[] addresses = new UInt32[1] { address };
                            List<UInt32> words = new List<UInt32>();
                            List<List<UInt32>> data = new List<List<UInt32>>();
                            words.Add(0);
                            data.Add(words);
                            GT.RegisterRead(handles, 1, addresses, wordCounts, ref data);
                            int value = (int)data[0][0];
                            // For 768 the channel's 16-bit field is taken by shifting right by its
                            // second PinRouting entry and keeping the low 16 bits; shift binds
                            // tighter than &, so the mask applies after the shift.
                            if (regAddress == 768)
                            {
                                value = value >> PinMappings.PinRouting[bit][1] & 65535;
                            }
                            outBits[selcnt].Add(value);
                        }
                    }
                    else
                    {
                        // Parallel reads the word once and reports, for each channel, the single
                        // bit at its channel number: a word of 10 gives 1 for channel 1 and 0 for
                        // channel 2.
                        UInt32[] handles = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                        UInt32[] wordCounts = new UInt32[1] { 1 };
                        UInt32[] addresses = new UInt32[1] { regAddress };
                        List<UInt32> words = new List<UInt32>();
                        List<List<UInt32>> data = new List<List<UInt32>>();
                        words.Add(0);
                        data.Add(words);
                        GT.RegisterRead(handles, 1, addresses, wordCounts, ref data);
                        int registerValue = (int)data[0][0];

                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            outBits[selcnt].Add(registerValue >> ChannelMeterState.GetMeterValues()[selcnt][i] & 1);
                        }
                    }
                } //for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)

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
        /// reg read of the whole register value
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int ReadRegisterValues(int regAddress, out List<int> outBits)
        {
            // Reads the whole word at regAddress from each group's handle, giving one int per
            // group in group order with no per-channel split; the uint is cast to int, so a set
            // top bit shows as a negative value.
            outBits = new List<int>();
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    UInt32[] handles = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                    UInt32[] wordCounts = new UInt32[1] { 1 };
                    UInt32[] addresses = new UInt32[1] { (uint)regAddress };
                    List<UInt32> words = new List<UInt32>();
                    List<List<UInt32>> data = new List<List<UInt32>>();
                    words.Add(0);
                    data.Add(words);
                    GT.RegisterRead(handles, 1, addresses, wordCounts, ref data);

                    outBits.Add((int)data[0][0]);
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
        /// reset mode for status register
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteRegisterBitValue(int regAddress, int data, bool reset,
            bool hasReset = true)
        {
            // Loops over GetHandles() rather than the group count, so GetMeterValues() needs an
            // entry for each handle; errors other than SITEException are only logged, and the
            // caller gets no result.
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetHandles().Count; ++selcnt)
                {
                    int[] handles = new int[1] { ChannelMeterState.GetHandles()[selcnt] };
                    int handleCount = handles.Length;
                    int[] addresses = new int[1] { regAddress };
                    int[] wordCounts = new int[1] { 1 };
                    int[][] writeData = new int[handleCount][];
                    int[][] readData = new int[handleCount][];

                    // Without reset, data is written as a whole word to each channel's own
                    // register at regAddress + 4 × channel number, e.g. channel 2 writes
                    // regAddress+8.
                    if (!reset)
                    {
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count; ++i)
                        {
                            addresses = new int[1] { regAddress + (ChannelMeterState.GetMeterValues()[selcnt][i] * 4) };
                            writeData[0] = new int[] { data };
                            GT.RegisterWrite(handles, handleCount, addresses, wordCounts, writeData);
                        }
                    }
                    else
                    {
                        int registerValue = 0;
                        // With reset, the shared word at regAddress is read first when hasReset,
                        // or taken as 0, and each channel's bit is then set for data 1 or cleared
                        // for data 0; any other data leaves the bits as they are.
                        if (hasReset)
                        {
                            // The row must exist before the read so GT.RegisterRead has a slot to
                            // fill.
                            readData[0] = new int[1];
                            GT.RegisterRead(handles, handleCount, addresses, wordCounts, ref readData);
                            registerValue = readData[0][0];
                        }
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count; ++i)
                        {
                            List<int> bit = new List<int> { ChannelMeterState.GetMeterValues()[selcnt][i] };
                            if (1 == data)
                                registerValue = BitExtensions.SetBits(registerValue, bit);
                            else if (data == 0)
                                registerValue = BitExtensions.ClearBits(registerValue, bit);
                            // The word is written after each channel, so the register passes
                            // through each partial value and only the last write carries all the
                            // channel bits.
                            writeData[0] = new int[] { registerValue };
                            GT.RegisterWrite(handles, handleCount, addresses, wordCounts, writeData);
                        }//for
                    }
                }//for
            }//try
            catch (ErrorHandler.Models.SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        } //WriteRegisterBitValue(...)
        #endregion

    } //class RegisterBitCodec
} //RegisterBitAccess
