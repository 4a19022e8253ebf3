/*
 * Reads and writes sub registers of the EEPROM, calibration BRAM or MAX switch through a
 * per-device command offset on each card handle. A write builds one command word for each meter
 * value of each group and writes it to the device's command offset on that group's handle. A read
 * clears the device's FIFO and writes a read command word. It then waits for the read FIFO and
 * reads the data offset, which is 4 above the command offset. SITEException passes through; any
 * other exception is logged and gives -1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ins.GtPhy;
using ErrorHandler.Models;
using TargetDefinitions;
using Device.Peripherals;
using Ins.Resources;
using Diagnostics;

namespace SubRegisterAccess
{
    using CardReadiness;
    using ChannelMeter;
    using RegisterAddressing;
    /// <summary>
    /// Sub register read and write support of the dps board.
    /// </summary>
    class SubRegisterController
    {
        ///<summary>
        ///Write sub register.
        ///</summary>
        /// <param name="data">Data to write, range{0x0~0xFFFF}.</param>
        /// <param name="subAddress">Sub a address.</param>
        /// <param name="regType">Sub register type.</param>
        /// <param name="btoggle">To check whether the register need to be check or not</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int WriteSubRegister(int data, int subAddress, BoardDevice regType = BoardDevice.EEPROM, bool btoggle = false)
        {
            try
            {
                // Group m pairs its handle in GetHandles with its meter value list in
                // GetMeterValues at the same index.
                for (int m = 0; m < ChannelMeterState.GetGroupCount(); m++)
                {
                    uint[] hindexlist = new uint[] { (uint)ChannelMeterState.GetHandles()[m] };
                    List<uint> offset = new List<uint>();
                    uint[] length = new uint[1] { 1 };
                    for (int i = 0; i < ChannelMeterState.GetMeterValues()[m].Count; i++)
                    {
                        int subdata;
                        RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Write, data, subAddress, ChannelMeterState.GetMeterValues()[m][i], out subdata, regType);
                        // Command offsets are 0x710 for the EEPROM, 0x740 for the calibration BRAM
                        // and 0x420 for the MAX switch; any other device adds no offset.
                        if (regType == BoardDevice.EEPROM)
                        {
                            offset.Add(0x710u);
                        }
                        else if (regType == BoardDevice.CalibrationBRAM)
                        {
                            offset.Add(0x740u);
                        }
                        else if (regType == BoardDevice.MAXSwitch)
                        {
                            offset.Add(0x420u);
                        }
                        // The ready wait runs only when btoggle is set, and a timeout is only
                        // reported: the word is still written.
                        if (btoggle && FifoWaiter.WaitWriteDataReady((uint)ChannelMeterState.GetHandles()[m], regType, 200) != 0)
                        { ErrorLog.ReportStringPair("Dps8.WriteSubRegister", string.Format(ErrorMessages.TimeOut(), regType.ToString(), "check writeable")); }


                        // The payload is one list per handle with one word each, matching the
                        // single handle and the length of 1.
                        List<uint> list = new List<uint>();
                        List<List<uint>> writedata = new List<List<uint>>();
                        list.Add((uint)subdata);
                        writedata.Add(list);
                        GT.RegisterWrite(hindexlist, 1, offset.ToArray(), length, writedata);


                    }
                }
                // Timeouts reported above do not change this result.
                return 0;
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }

        /// <summary>
        /// Read sub register of every handle.
        /// </summary>
        /// <param name="subAddress">Sub address.</param>
        /// <param name="data">Data to read, range{0x0~0xFFFF}.</param>
        /// <param name="regType">Sub register type.</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ReadSubRegisters(int subAddress, out List<int> data, BoardDevice regType = BoardDevice.EEPROM)
        {
            // data is created before the try, so the caller gets a list even when an exception is
            // caught.
            data = new List<int>();
            try
            {
                // Each group gets one read on its handle, in group order, not one per meter value
                // as in the write.
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    int subdata;
                    // The return code is not checked: a failed read adds -1 to data, and this
                    // method still returns 0.
                    ReadSubRegister(ChannelMeterState.GetHandles()[i], subAddress, out subdata, regType);
                    data.Add(subdata);
                }
                return 0;
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }

        /// <summary>
        /// Read sub register.
        /// </summary>
        /// <param name="hindex">Hindex.</param>
        /// <param name="subAddress">Sub a address.</param>
        /// <param name="data">Data to read, range{0x0~0xFFFF}.</param>
        /// <param name="regType">Sub register type.</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ReadSubRegister(int hindex, int subAddress, out int data, BoardDevice regType)
        {
            // -1 lies outside 0 to 0xFFFF, so it marks a read that did not finish.
            data = -1;
            try
            {

                // Clearing the FIFO first drops old words, so the word read below answers this
                // request.
                FifoWaiter.ClearSubRegisterFifo((uint)hindex, regType, 200);
                int subdata;
                // A read command carries only the sub address; data and meter value are passed as
                // 0.
                RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Read, subAddress, 0, 0, out subdata, regType);
                List<uint> list = new List<uint>();
                list.Add((uint)subdata);
                List<List<uint>> writedata = new List<List<uint>>();
                writedata.Add(list);

                uint[] hindexlist = new uint[] { (uint)hindex };
                List<uint> offset = new List<uint>();
                // An unsupported device is reported but leaves offset empty, and the steps below
                // still run.
                if (regType == BoardDevice.EEPROM)
                { offset.Add(0x710u); }
                else if (regType == BoardDevice.CalibrationBRAM)
                { offset.Add(0x740u); }
                else if (regType == BoardDevice.MAXSwitch)
                { offset.Add(0x420u); }
                else
                { ErrorLog.ReportStringPair("Dps8.DpsBrdSubRegister.ReadSubRegister", String.Format(ErrorMessages.EnumFunctionNotSupport(), regType)); }
                uint[] length = new uint[1] { 1 };
                // Writing the command word starts the read; its result is then taken from the data
                // offset.
                GT.RegisterWrite(hindexlist, (uint)hindexlist.Length, offset.ToArray(), length, writedata);
                // The read waits up to 1000, against 200 for the write check; a timeout is only
                // reported, and the read below still runs.
                if (!FifoWaiter.WaitReadFifoReady(hindex, regType, 1000))
                {
                    ErrorLog.ReportStringPair("Dps8.DpsBrdSubRegister.ReadSubRegister", string.Format(ErrorMessages.TimeOut(), regType, "readable check"));
                }
                // The one-zero list gives RegisterRead a slot, which it fills through ref.
                list = new List<uint>();
                list.Add((uint)0);
                writedata = new List<List<uint>>();
                writedata.Add(list);
                offset = new List<uint>();
                if (regType == BoardDevice.EEPROM)
                { offset.Add(0x714u); }
                else if (regType == BoardDevice.CalibrationBRAM)
                { offset.Add(0x744u); }
                else if (regType == BoardDevice.MAXSwitch)
                { offset.Add(0x424u); }
                GT.RegisterRead(hindexlist, (uint)hindexlist.Length, offset.ToArray(), length, ref writedata);
                // Only the low 16 bits are kept, so a raw 0x0001ABCD gives 0xABCD.
                data = (int)writedata[0][0] & 0xFFFF;
                return 0;
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }
    }
}
