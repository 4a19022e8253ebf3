using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ErrorHandler;
using Ins.GtPhy;
using GtPhyDriver = Ins.GtPhy.GT;
using ErrorHandler.Models;
using TargetDefinitions;
using Device.Peripherals;
using Ins.Resources;
using Diagnostics2;

namespace RegisterBitAccess2
{
    using Utilities;

    class RegisterBitOperations
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadBitFields(List<int> hindexlist, List<List<int>> lanelist, int register
            , out List<List<int>> ldata, bool btoggle)
        {
            // ldata gets one inner list per handle, in handle order; lanelist must hold at least
            // as many entries as hindexlist.
            ldata = new List<List<int>>();
            try
            {
                for (int i = 0; i < hindexlist.Count; i++)
                {
                    // The inner list is added before any read, so a failing read leaves a partial
                    // list for this handle.
                    ldata.Add(new List<int>());
                    int[] fromDutList = new int[1] {hindexlist[i]};
                    int fromdutCount = fromDutList.Length;
                    int[] offset = new int[] { register };
                    int[] length = new int[1] { 1 };
                    int[][] rxdata = new int[fromdutCount][];
                    rxdata[0] = new int[length[0]];
                    if (btoggle == false)
                    {
                        foreach (int j in lanelist[i])
                        {
                            // Per-lane mode reads one register per lane: the registers sit 4 bytes
                            // apart, so lane 3 of register 0x100 is read at 0x10C.
                            offset = new int[] { register + j * 4 };
                            GtPhyDriver.RegisterRead(fromDutList, fromdutCount, offset, length, ref rxdata);
                            ldata[i].Add(rxdata[0][0]);
                        }
                    }
                    else
                    {
                        // Toggle mode reads the shared register once and returns bit j for each
                        // lane j, each as 0 or 1.
                        GtPhyDriver.RegisterRead(fromDutList, fromdutCount, offset, length, ref rxdata);
                        foreach (int j in lanelist[i])
                        { ldata[i].Add((rxdata[0][0] >> j) & 1); }
                    }
                }
                
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            { ErrorLog.ReportStackTrace(ex);}

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteBitFields(List<int> hindexlist, List<List<int>> lanelist, int register, int data
            , bool btoggle)
        {
            try
            {
                for (int i = 0; i < hindexlist.Count; i++)
                {
                    int[] fromDutList = new int[1] { hindexlist[i] };
                    int fromdutCount = fromDutList.Length;
                    int[] offset = new int[] { register };
                    int[] length = new int[1] { 1 };
                    int[][] writedata = new int[fromdutCount][];
                    int[][] readdata = new int[fromdutCount][];
                    if (btoggle == false)
                    {

                        foreach (int j in lanelist[i])
                        {
                            // Per-lane mode writes data unchanged to each lane's own register at
                            // register + lane * 4.
                            offset = new int[] { register + j * 4 };
                            writedata[0] = new int[] { data };
                            GtPhyDriver.RegisterWrite(fromDutList, fromdutCount, offset, length, writedata);

                        }
                    }
                    else
                    {
                        int readdata0 = 0;
                        readdata[0] = new int[1];
                        // Toggle mode is a read-modify-write of one shared register so that bits
                        // of lanes not listed keep their values.
                        GtPhyDriver.RegisterRead(fromDutList, fromdutCount, offset, length, ref readdata);
                        readdata0 = readdata[0][0];
                        foreach (int j in lanelist[i])
                        {
                            // Only data 1 sets and data 0 clears; any other value writes back the
                            // register unchanged.
                            if (1 == data)
                            { readdata0 = BitExtensions.SetBits(readdata0, new List<int>() { j }); }
                            else if (data == 0)
                            { readdata0 = BitExtensions.ClearBits(readdata0, new List<int>() { j }); }
                        }
                        writedata[0] = new int[] { readdata0 };
                        // One write per handle, after all lane bits are changed.
                        GtPhyDriver.RegisterWrite(fromDutList, fromdutCount, offset, length, writedata);
                    }
                }
            }
            catch (SITEException)
            { throw; }
            catch (System.Exception ex)
            { ErrorLog.ReportStackTrace(ex);}

        }

        /// <summary>
        /// Construct.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegisterBitOperations() { }

    }


}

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
                // One pass per group: every meter value of the group gets its own command word,
                // and all of them go to the group's single handle.
                for (int m = 0; m < ChannelMeterState.GetGroupCount(); m++)
                {
                    uint[] hindexlist = new uint[] { (uint)ChannelMeterState.GetHandles()[m] };
                    List<uint> offset = new List<uint>();
                    uint[] length = new uint[1] { 1 };
                    for (int i = 0; i < ChannelMeterState.GetMeterValues()[m].Count; i++)
                    {
                        int subdata;
                        // For a write, data goes in as the slave index and subAddress as the
                        // address field of the command word.
                        RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Write, data, subAddress, ChannelMeterState.GetMeterValues()[m][i], out subdata, regType);
                        if (regType == BoardDevice.EEPROM)
                        {
                            // offset gains one entry on every inner pass, yet length stays 1, so
                            // the later offset entries ride along unused.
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
                        // The writable check runs only when btoggle is set; a time-out is logged
                        // and the write still goes ahead.
                        if (btoggle && FifoWaiter.WaitWriteDataReady((uint)ChannelMeterState.GetHandles()[m], regType, 200) != 0)
                        { ErrorLog.ReportStringPair("Dps8.WriteSubRegister", string.Format(ErrorMessages.TimeOut(), regType.ToString(), "check writeable")); }


                        List<uint> list = new List<uint>();
                        List<List<uint>> writedata = new List<List<uint>>();
                        list.Add((uint)subdata);
                        writedata.Add(list);
                        GtPhyDriver.RegisterWrite(hindexlist, 1, offset.ToArray(), length, writedata);


                    }
                }
                // Returns 0 even when a time-out was logged; -1 only on an exception other than
                // SITEException.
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
            data = new List<int>();
            try
            {
                for (int i = 0; i < ChannelMeterState.GetGroupCount(); i++)
                {
                    int subdata;
                    // The result of each read is not checked, so a failing handle adds -1 to data.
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
            data = -1;
            try
            {

                // Leftover FIFO content is cleared first so that the value read later belongs to
                // this request; the result of the clear is ignored.
                FifoWaiter.ClearSubRegisterFifo((uint)hindex, regType, 200);
                int subdata;
                // For a read, subAddress goes in the slave index field and the address field is 0.
                RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Read, subAddress, 0, 0, out subdata, regType);
                List<uint> list = new List<uint>();
                list.Add((uint)subdata);
                List<List<uint>> writedata = new List<List<uint>>();
                writedata.Add(list);

                uint[] hindexlist = new uint[] { (uint)hindex };
                List<uint> offset = new List<uint>();
                if (regType == BoardDevice.EEPROM)
                { offset.Add(0x710u); }
                else if (regType == BoardDevice.CalibrationBRAM)
                { offset.Add(0x740u); }
                else if (regType == BoardDevice.MAXSwitch)
                { offset.Add(0x420u); }
                else
                { ErrorLog.ReportStringPair("Dps8.DpsBrdSubRegister.ReadSubRegister", String.Format(ErrorMessages.EnumFunctionNotSupport(), regType)); }
                uint[] length = new uint[1] { 1 };
                GtPhyDriver.RegisterWrite(hindexlist, (uint)hindexlist.Length, offset.ToArray(), length, writedata);
                // A time-out is logged but the result register is still read.
                if (!FifoWaiter.WaitReadFifoReady(hindex, regType, 1000))
                {
                    ErrorLog.ReportStringPair("Dps8.DpsBrdSubRegister.ReadSubRegister", string.Format(ErrorMessages.TimeOut(), regType, "readable check"));
                }
                list = new List<uint>();
                list.Add((uint)0);
                writedata = new List<List<uint>>();
                writedata.Add(list);
                offset = new List<uint>();
                // Each result register sits 4 bytes above its command register.
                if (regType == BoardDevice.EEPROM)
                { offset.Add(0x714u); }
                else if (regType == BoardDevice.CalibrationBRAM)
                { offset.Add(0x744u); }
                else if (regType == BoardDevice.MAXSwitch)
                { offset.Add(0x424u); }
                GtPhyDriver.RegisterRead(hindexlist, (uint)hindexlist.Length, offset.ToArray(), length, ref writedata);
                int tmp = (int)writedata[0][0];
                // Only the low 16 bits are kept, matching the 0x0..0xFFFF data range.
                data = tmp & 0xFFFF;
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

namespace CardReadiness
{
    using HardwareAccess;
    using DpsCardInitialization;
    using LogManagement;

    /// <summary>
    /// All the method support to wait for the sub register fifo of the dps board
    /// </summary>
    class FifoWaiter
    {
        #region Get/Write one sub register support
        ///<summary>
        ///Wait dps read fifo ready.
        ///</summary>
        /// <param name="hindex">Hindex.</param>
        /// <param name="dpsType">Dps sub register type.</param>
        /// <param name="ovt">Over time(unit is ms).</param>
        /// <returns>true - Success, false - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WaitReadFifoReady(int hindex, BoardDevice dpsType, int ovt = 200)
        {
            try
            {
                // The loop ends when toTime goes false or time runs out; other types leave toTime
                // false and end after one pass, returning true.
                bool toTime = false;
                int readData = 0xFFFF;
                bool btimeout = false;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do
                {
                    if (sw.ElapsedMilliseconds > ovt)
                    {
                        btimeout = true;
                        break;
                    }
                    if (dpsType == BoardDevice.AD5560)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x3C, out readData);
                        // For AD5560 and EEPROM a low byte of 1 means keep waiting; ADCCNV uses
                        // the opposite sense.
                        toTime = (readData & 0xFF) == 0x01;
                    }
                    else if (dpsType == BoardDevice.ADCCNV)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x228, out readData);
                        toTime = (readData & 0xFF) != 0x01;
                    }
                    else if (dpsType == BoardDevice.EEPROM)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x71C, out readData);
                        toTime = (readData & 0xFF) == 0x01;
                    }
                } while (toTime);
                sw.Stop();
                // Returns false only on time-out or exception.
                return btimeout ? false : true;
            }
            catch (Exception ex)
            {
                Message.ErrorMessage("Wait read dps fifo ready occurred exception, exception message is " + ex.Message, "Exception", false);
                return false;
            }
        }

        ///<summary>
        ///Wait dps write data ready.
        ///</summary>
        /// <param name="hindex">Hindex.</param>
        /// <param name="dpsType">Dps sub register type.</param>
        /// <param name="ovt">Over time(unit is ms).</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int WaitWriteDataReady(uint hindex, BoardDevice dpsType = BoardDevice.AD5560, int ovt = 200)
        {
            try
            {
                bool btimeout = false;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // The loop waits until the low byte of the status reads 0; other types never read
                // and keep 0xFF, so they wait until the time-out.
                int readData = 0xFF;
                do
                {
                    if (sw.ElapsedMilliseconds > ovt)
                    {
                        btimeout = true;
                        break;
                    }
                    if (dpsType == BoardDevice.AD5560)
                    {
                        RegisterAccessor.ReadRegister((int)hindex, 0x38, out readData);
                    }
                    else if (dpsType == BoardDevice.EEPROM)
                    {
                        RegisterAccessor.ReadRegister((int)hindex, 0x718, out readData);
                    }
                }
                while ((readData & 0xFF) != 0);
                sw.Stop();
                return btimeout ? -1 : 0;
            }
            catch (Exception ex)
            {
                Message.ErrorMessage("Wait DPS write data ready exception, exception message is " + ex.Message, "Sub register writable check exception", false);
                return -1;
            }
        }

        /// <summary>
        /// Clear sub register fifo.
        /// </summary>
        /// <param name="hindex">Hindex.</param>
        /// <param name="dpsType">Dps sub register type.</param>
        /// <param name="ovt">Wait time(unit is ms).</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ClearSubRegisterFifo(uint hindex, BoardDevice dpsType = BoardDevice.AD5560, int ovt = 200)
        {
            try
            {
                int readData = 0xFF;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                bool btimeout = false;
                int control;
                do
                {

                    // The control register is read each pass and its value discarded; the loop
                    // runs while the status low byte is 0.
                    if (dpsType == BoardDevice.AD5560)
                    {
                        RegisterAccessor.ReadRegister((int)hindex, 0x34, out control);
                        RegisterAccessor.ReadRegister((int)hindex, 0x3C, out readData);
                    }
                    else if (dpsType == BoardDevice.EEPROM)
                    {
                        RegisterAccessor.ReadRegister((int)hindex, 0x714, out control);
                        RegisterAccessor.ReadRegister((int)hindex, 0x71C, out readData);
                    }
                    // The time check comes after the reads, so at least one pass always runs.
                    if (sw.ElapsedMilliseconds > ovt)
                    {
                        btimeout = true;
                        break;
                    }
                } while ((readData & 0xFF) == 0);
                sw.Stop();
                return btimeout ? -1 : 0;
            }
            catch (Exception)
            {
                Message.ErrorMessage("Clear " + CardInitializer.Cards.FindtheSlotNameByHandle(hindex) + " sub register FIFO occurred exception", "Sub register fifo clear exception", false);
                LogHelper.WriteError(string.Format("Clear {0} sub register FIFO of {1} occurred exception",
                        CardInitializer.Cards.FindtheSlotNameByHandle(hindex), dpsType));
                return -1;
            }
        }
        #endregion




    }


}

namespace DmaAccess2
{
    using ChannelMeter;

    //The class is using to support the DPS to read data by DMA
    class DmaReader
    {
        /// <summary>
        /// Function to support DPS board can get data from drv by DMA
        /// </summary>
        /// <param name="address">Start address.</param>
        /// <param name="odata">Read data of every handle.</param>
        /// <param name="length">Data length.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadDma(int address, out int[][] odata,
            int length)
        {
            // odata gets one array per handle, in handle order; on an exception the rest stay
            // null.
            odata = new int[ChannelMeterState.GetHandles().Count][];
            try
            {
                for (int i = 0; i < ChannelMeterState.GetHandles().Count; i++)
                {
                    int[][] data = new int[1][];
                    // The buffer is made fresh for each handle so every odata entry is its own
                    // array of length words.
                    data[0] = new int[length];
                    GtPhyDriver.DMARead(new int[] { ChannelMeterState.GetHandles()[i] }, 1, new long[] { address }, new int[] { length }, ref data);
                    odata[i] = data[0];
                }
            }
            catch (SITEException)
            { throw; }
            catch (Exception ex)
            { ErrorLog.ReportStackTrace(ex); }
        }
    }
}

namespace RegisterAddressing
{
    //To support composing the zspi and spi command word of the dps board

    class RegisterAddressCalculator
    {
        /// <summary>
        /// Command definition.
        /// </summary>
        /// <param name="mode">Access mode i.e. read or write.</param>
        /// <param name="slaveIndex">Slave index.</param>
        /// <param name="address">Memory address.</param>
        /// <param name="instructionData">Instruction type.</param>
        /// <param name="ocommand">Command.</param>
        /// <param name="zspiType">Device type.</param>
        /// <returns>0 - Success, other - failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ComposeRegisterWord(AccessDirection mode, int slaveIndex,
            int address, int instructionData, out int ocommand, BoardDevice zspiType = BoardDevice.AD5560)
        {
            // Bit 31 of the command word is 1 for a read and 0 for a write.
            int oeValue = mode == AccessDirection.Read ? 1 : 0;
            int LDACSET1 = 1;
            int ret = 0;
            ocommand = 0;
            // Any device type outside the listed ones leaves ocommand at 0 and still returns 0.
            if ((int)zspiType == (int)BoardDevice.AD5560)
            {
                // For AD5560 the LDAC bit is placed at 23 + instructionData, since + binds tighter
                // than <<; e.g. instructionData 1 puts it at bit 24. slaveIndex is masked to 7
                // bits (16..22) and address to 16 bits, with the read flag in bit 31.
                ocommand = (oeValue << 31) | (LDACSET1 << 23 + instructionData) | ((slaveIndex & 0x7F) << 16) | (address&0xFFFF);
                return ret;
            }
            else if(zspiType == BoardDevice.EEPROM || zspiType == BoardDevice.CalibrationBRAM || zspiType == BoardDevice.MAXSwitch)
            {
                // Sub-register devices take slaveIndex unmasked in bits 16 and up and the low 16
                // address bits; e.g. a write of data 0x1234 to sub address 0x05 gives 0x00051234,
                // and a read sets bit 31 as well.
                ocommand = (oeValue << 31) | (slaveIndex << 16) | (address & 0xFFFF);
            }
            return ret;
        }
    }
}
