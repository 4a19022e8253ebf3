/*
 * Polls status registers of one DPS card handle through RegisterAccessor until the low byte of a
 * device-specific register reaches its wanted state, or until a Stopwatch passes timeoutMs. Each
 * device type, AD5560, ADCCNV or EEPROM, has its own register addresses for the same wait.
 * WaitReadFifoReady reports success as true, while WaitWriteDataReady and ClearSubRegisterFifo
 * return 0 on success and -1 on timeout. Every method catches exceptions, reports them through
 * Message.ErrorMessage and returns the same failure value as a timeout, so callers cannot tell the
 * two apart.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ErrorHandler;
using Device.Peripherals;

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
        /// <param name="timeoutMs">Over time(unit is ms).</param>
        /// <returns>true - Success, false - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool WaitReadFifoReady(int hindex, BoardDevice dpsType, int timeoutMs = 200)
        {
            try
            {
                // The loop ends when keepWaiting goes false or time runs out; other types leave
                // keepWaiting false and end after one pass, returning true.
                bool keepWaiting = false;
                int readData = 0xFFFF;
                bool btimeout = false;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do
                {
                    // The time check comes before each read, so a negative timeoutMs fails before
                    // any register is read, since elapsed time is never below zero.
                    if (sw.ElapsedMilliseconds > timeoutMs)
                    {
                        btimeout = true;
                        break;
                    }
                    // AD5560 and EEPROM keep waiting while the low byte is 0x01, and ADCCNV waits
                    // the other way, until it becomes 0x01. For AD5560, a read of 0x0101 keeps the
                    // loop going and 0x0100 ends it.
                    if (dpsType == BoardDevice.AD5560)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x3C, out readData);
                        keepWaiting = (readData & 0xFF) == 0x01;
                    }
                    else if (dpsType == BoardDevice.ADCCNV)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x228, out readData);
                        keepWaiting = (readData & 0xFF) != 0x01;
                    }
                    else if (dpsType == BoardDevice.EEPROM)
                    {
                        RegisterAccessor.ReadRegister(hindex, 0x71C, out readData);
                        keepWaiting = (readData & 0xFF) == 0x01;
                    }
                } while (keepWaiting);
                sw.Stop();
                // Within the try block, only a timeout gives false.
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
        /// <param name="timeoutMs">Over time(unit is ms).</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int WaitWriteDataReady(uint hindex, BoardDevice dpsType = BoardDevice.AD5560, int timeoutMs = 200)
        {
            try
            {
                bool btimeout = false;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Since readData starts at 0xFF, a type other than AD5560 or EEPROM reads no
                // register and the loop runs until the timeout, returning -1.
                int readData = 0xFF;
                do
                {
                    if (sw.ElapsedMilliseconds > timeoutMs)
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
        /// <param name="timeoutMs">Wait time(unit is ms).</param>
        /// <returns>0 - Success, other - Failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ClearSubRegisterFifo(uint hindex, BoardDevice dpsType = BoardDevice.AD5560, int timeoutMs = 200)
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

                    // Each pass reads the control register and then the status register before
                    // checking the time, so at least one read of each happens even with a negative
                    // timeoutMs.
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
                    // The time check comes before the loop test, so a pass that reads a nonzero
                    // status after the timeout has passed still returns -1.
                    if (sw.ElapsedMilliseconds > timeoutMs)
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
