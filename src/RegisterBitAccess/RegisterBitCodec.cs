using System;
using System.Collections.Generic;
using System.Linq;

using Ins.Models;
using Ins.GtPhy;
using GtPhyDriver = Ins.GtPhy.GT;
using ChannelMeter;
using Utilities;
using Diagnostics2;
using CardReadiness;
using Device.Peripherals;
using Device.PinRouting;
using ModeDefinitions;


namespace RegisterBitAccess
{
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
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    // Each group is addressed through its own handle, so every read and write
                    // below touches one card's register only.
                    UInt32[] Handle = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                    UInt32[] nCount = new UInt32[1] { 1 };
                    UInt32[] Count = new UInt32[1] { regAddress };
                    int WData = 0;
                    if (!parallel)
                    {
                        // With hasReset the current register value is read back first, so bits
                        // outside the selected channels keep their hardware state; without it,
                        // originalValue is used as the base and any bits not named here take its
                        // value.
                        if (hasReset)
                        {
                            List<UInt32> hash1 = new List<UInt32>();
                            List<List<UInt32>> hash = new List<List<UInt32>>();
                            hash1.Add(0);
                            hash.Add(hash1);
                            GtPhyDriver.RegisterRead(Handle, 1, Count, nCount, ref hash);
                            originalValue = (int)hash[0][0];
                        }
                        // Read-modify-write: each selected channel number is a bit index in the
                        // same register word, so channel 3 changes only bit 3.
                        WData = originalValue;
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            List<int> bit = new List<int> { ChannelMeterState.GetMeterValues()[selcnt][i] };
                            // With a bits table, each channel gets its own 0 or 1; otherwise every
                            // selected channel gets data. Any nonzero value sets the bit, so data
                            // 2 acts like 1.
                            int bWrite = (bits == null) ? data : bits[selcnt][i];
                            switch (bWrite)
                            {
                                case 0:
                                    WData = BitExtensions.ClearBits(WData, bit);
                                    break;
                                default:
                                    WData = BitExtensions.SetBits(WData, bit);
                                    break;
                            } //switch
                        }
                    }
                    else
                    {
                        // Parallel mode writes data as the whole register word and ignores channel
                        // selection, originalValue and bits.
                        WData = data;
                    }
                    List<UInt32> writeValue = new List<UInt32>();
                    List<List<UInt32>> writeList = new List<List<UInt32>>();
                    writeValue.Add((uint)WData);
                    writeList.Add(writeValue);
                    // One write per group after all bits are merged, so the register never shows a
                    // half-updated channel set.
                    GtPhyDriver.RegisterWrite(Handle, 1, Count, nCount, writeList);
                }
                return 0;
            }
            catch (ErrorHandler.Models.SITEException)
            {
                // SITEException is rethrown unchanged; any other failure is logged and reported as
                // -1. Groups already written before the failure stay written.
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
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    // Register 512 is read only after the ADCCNV FIFO of that card reports ready,
                    // waiting with the value 200. The result of the wait is not checked, so a
                    // timeout still goes on to read.
                    if (regAddress == 512)
                    {
                        FifoWaiter.WaitReadFifoReady(ChannelMeterState.GetHandles()[selcnt], BoardDevice.ADCCNV, 200);
                    }

                    // outBits keeps one inner list per group, in group order, even when the group
                    // has no channels, so outBits[selcnt] lines up with the handle index.
                    outBits.Add(new List<int>());

                    if (mode != AccessMode.Parallel)
                    {
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            int bit = ChannelMeterState.GetMeterValues()[selcnt][i];
                            uint regMask = 0;
                            if (mode == AccessMode.PerChannel)
                            {
                                // PerChannel: each channel has its own register at a 4-byte
                                // stride, e.g. base 256 and channel 3 read address 268.
                                regMask = regAddress + (uint)(4 * bit);
                            }
                            else if (mode == AccessMode.PerChannelPair)
                            {
                                // Register 768 is looked up per channel in PinRouting: entry [0]
                                // is the address and entry [1] the shift of a 16-bit field.
                                if (regAddress == 768)
                                    regMask = (uint)PinMappings.PinRouting[bit][0];
                                else
                                    regMask = regAddress + 4u * ((uint)bit / 2u);
                            }
                            else
                            {
                                // Any other non-parallel mode reads the base register once per
                                // channel and returns the whole word each time.
                                regMask = regAddress;
                            }
                            UInt32[] Handle = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                            UInt32[] nCount = new UInt32[1] { 1 };
                            UInt32[] Count = new UInt32[1] { regMask };
                            List<UInt32> hash1 = new List<UInt32>();
                            List<List<UInt32>> hash = new List<List<UInt32>>();
                            hash1.Add(0);
                            hash.Add(hash1);
                            GtPhyDriver.RegisterRead(Handle, 1, Count, nCount, ref hash);
                            int value = (int)hash[0][0];
                            if (regAddress == 768)
                            {
                                // Shift binds tighter than &, so this is (value >> shift) &
                                // 0xFFFF, keeping only the 16-bit field of this channel.
                                value = value >> PinMappings.PinRouting[bit][1] & 65535;
                            }
                            outBits[selcnt].Add(value);
                        }
                    }
                    else
                    {
                        UInt32[] Handle_a = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                        UInt32[] nCount_a = new UInt32[1] { 1 };
                        UInt32[] Count_a = new UInt32[1] { regAddress };
                        List<UInt32> hash_a1 = new List<UInt32>();
                        List<List<UInt32>> hash_a = new List<List<UInt32>>();
                        hash_a1.Add(0);
                        hash_a.Add(hash_a1);
                        // Parallel mode reads the register once per group and splits it into one
                        // 0/1 entry per selected channel bit.
                        GtPhyDriver.RegisterRead(Handle_a, 1, Count_a, nCount_a, ref hash_a);
                        int value_a = (int)hash_a[0][0];

                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count(); ++i)
                        {
                            outBits[selcnt].Add(value_a >> ChannelMeterState.GetMeterValues()[selcnt][i] & 1);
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
            outBits = new List<int>();
            try
            {
                for (int selcnt = 0; selcnt < ChannelMeterState.GetGroupCount(); ++selcnt)
                {
                    UInt32[] Handle = new UInt32[1] { (UInt32)ChannelMeterState.GetHandles()[selcnt] };
                    UInt32[] nCount = new UInt32[1] { 1 };
                    UInt32[] Count = new UInt32[1] { (uint)regAddress };
                    List<UInt32> hash1 = new List<UInt32>();
                    List<List<UInt32>> hash = new List<List<UInt32>>();
                    hash1.Add(0);
                    hash.Add(hash1);
                    GtPhyDriver.RegisterRead(Handle, 1, Count, nCount, ref hash);

                    // One whole 32-bit word per group, stored in group order; the uint is cast to
                    // int, so a word with bit 31 set comes back negative.
                    outBits.Add((int)hash[0][0]);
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
            try
            {
                // This loop counts handles, not GetGroupCount, so it relies on both counts being
                // the same for GetMeterValues()[selcnt].
                for (int selcnt = 0; selcnt < ChannelMeterState.GetHandles().Count; ++selcnt)
                {
                    int[] Handle = new int[1] { ChannelMeterState.GetHandles()[selcnt] };
                    int nHandle = Handle.Length;
                    int[] nCount = new int[1] { regAddress };
                    int[] Count = new int[1] { 1 };
                    int[][] Result = new int[nHandle][];
                    int[][] value = new int[nHandle][];

                    // Without reset, data is written whole to each selected channel's own register
                    // at base + 4 × channel.
                    if (!reset)
                    {
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count; ++i)
                        {
                            nCount = new int[1] { regAddress + (ChannelMeterState.GetMeterValues()[selcnt][i] * 4) };
                            Result[0] = new int[] { data };
                            GtPhyDriver.RegisterWrite(Handle, nHandle, nCount, Count, Result);
                        }
                    }
                    else
                    {
                        int nOffset = 0;
                        // In reset mode one shared register is changed bit by bit; the read-back
                        // base keeps unselected bits unless hasReset is false, in which case the
                        // base starts at 0.
                        if (hasReset)
                        {
                            value[0] = new int[1];
                            int[] pBuffer = Count;
                            GtPhyDriver.RegisterRead(Handle, nHandle, nCount, pBuffer, ref value);
                            nOffset = value[0][0];
                        }
                        for (int i = 0; i < ChannelMeterState.GetMeterValues()[selcnt].Count; ++i)
                        {
                            List<int> bit = new List<int> { ChannelMeterState.GetMeterValues()[selcnt][i] };
                            // Only 1 sets and 0 clears; any other data value rewrites the word
                            // unchanged.
                            if (1 == data)
                                nOffset = BitExtensions.SetBits(nOffset, bit);
                            else if (data == 0)
                                nOffset = BitExtensions.ClearBits(nOffset, bit);
                            Result[0] = new int[] { nOffset };
                            // The register is written once per channel, so bits build up one
                            // channel at a time.
                            GtPhyDriver.RegisterWrite(Handle, nHandle, nCount, Count, Result);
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
