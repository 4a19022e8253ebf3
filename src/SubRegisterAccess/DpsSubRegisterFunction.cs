using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ins.GtPhy;
using Ins.Resources;
using RegisterAddressing;
using TargetDefinitions;
using Device.Peripherals;
using CardReadiness;
using Diagnostics;

namespace SubRegisterAccess
{
    /// <summary>
    /// Reads and writes AD5560 registers behind a card handle. Each access sends one word built by
    /// RegisterAddressCalculator through the card's register path.
    /// </summary>
    internal class DpsSubRegisterFunction
    {
        /// <summary>
        /// The method for reading sub device register.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadSubRegister(int handle, int port, int subRegisterAddress, out int readBytes, bool isLog = true)
        {
            //Type of variable to send address convert
            int command;

            //Create the packet to send to the board : Send the value of the subRegisterAddress and port. 
            RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Read, subRegisterAddress, 0, port, out command, BoardDevice.AD5560);

            // Clears the sub-register FIFO before the read command is sent, so the word read
            // afterwards answers this command and not an earlier one.
            FifoWaiter.ClearSubRegisterFifo((uint)handle, BoardDevice.AD5560, 200);

            //The card to send to
            uint[] handles = { (uint)handle };

            //Dps8 : Direct AD5560 register access address.
            uint[] commandAddresses = { 0x30 };

            //Number of register words of the board - Dps8 : Reads as much as the SUB PACKET for each
            uint[] wordCounts = { 1 };

            //Memory for data to send
            // - Dps8 : Send AD5560 register address(2byte : SUB_RPACKET convert value)
            List<List<uint>> sendData = new List<List<uint>> { new List<uint> { (uint)command } };

            //Send to the board
            GT.RegisterWrite(handles, (uint)handles.Length, commandAddresses, wordCounts, sendData);

            //Dps8 : AD5560 read data register address.
            uint[] resultAddresses = { 0x34 };

            //Memory for reads - Dps8 : Read AD5560 SPI Port register
            List<List<uint>> readData = new List<List<uint>> { new List<uint> { 0 } };

            //Determine whether data has been recieved and been placed in to the FIFO
            bool isFifoReady = FifoWaiter.WaitReadFifoReady(handle, BoardDevice.AD5560, 10); //Repetitive reading of value - Check for Empty status

            //Only when data exists for receiving
            if (isFifoReady)
            {
                GT.RegisterRead(handles, (uint)handles.Length, resultAddresses, wordCounts, ref readData);
                // Only the low 16 bits are kept, so a raw word of 0x0001ABCD yields 0xABCD
                // (43981).
                readBytes = (int)readData[0][0] & 0xFFFF;
            }
            else
            {
                LogManagement.LogHelper.WriteLog(string.Format("AD5560 send read command, FIFO is empty. SUB REGISTER ADDRESS : 0x{0:X}", subRegisterAddress));

                //Dps8 : Send it to the register SUB_PACKET until it is no longer empty
                for (int tryIndex = 0; tryIndex < 4; tryIndex++)
                {
                    // Resends the same read command up to 4 times, with a wait argument of 1
                    // instead of 10, and stops at the first attempt whose FIFO reports ready.
                    GT.RegisterWrite(handles, (uint)handles.Length, commandAddresses, wordCounts, sendData);
                    isFifoReady = FifoWaiter.WaitReadFifoReady(handle, BoardDevice.AD5560, 1);
                    if (isFifoReady == true)
                    {
                        break;
                    }
                }

                //Dps8 : if it is no longer empty
                if (isFifoReady == true)
                {
                    GT.RegisterRead(handles, (uint)handles.Length, resultAddresses, wordCounts, ref readData);
                    readBytes = (int)readData[0][0] & 0xFFFF;
                }
                else
                {
                    // A successful read masks to 0..0xFFFF, so -1 lets callers tell a timeout
                    // apart from any register value.
                    readBytes = -1;
                    ErrorLog.ReportStringPair("Dps8.DpsSubRegisterFunction.ReadRegister",
                        string.Format(ErrorMessages.TimeOut(), "DPS", "read"));
                }
            }
        }

        /// <summary>
        /// The Method for writing sub device register
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteSubRegister(int handle, int port, int subRegisterAddress, int data, bool isLog = true)
        {
            //Type of variable to send address convert
                int command;
                
                //Create the packet to send to the board : Send the value of the subRegisterAddress and data. 
                //Define about variables of the SUB packets.
                RegisterAddressCalculator.ComposeRegisterWord(AccessDirection.Write, subRegisterAddress, data, port, out command, BoardDevice.AD5560);

                // Waits for write readiness before sending. Nothing is read back here, so the
                // write is not confirmed.
                FifoWaiter.WaitWriteDataReady((uint)handle, BoardDevice.AD5560, 200);

                //The card to send to
                uint[] handles = { (uint)handle };
                
                //Dps8 : Direct AD5560 register access address.
                uint[] commandAddresses = { 0x30 };
                
                //Number of register words of the board
                uint[] wordCounts = { 1 };

                //Memory for data to send
                List<List<uint>> sendData = new List<List<uint>> { new List<uint> { (uint)command } };

                //Send to the board
                GT.RegisterWrite(handles, 1, commandAddresses, wordCounts, sendData);
        }
    }
}
