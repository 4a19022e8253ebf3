/*
 * Gives test code word-level access to a DPS board's EEPROM and keeps calibration bookkeeping on
 * top of it. Write and Read send one dispatched command per call to the cards listed in
 * DpsBrd.ChannelProperties, and Read returns one 16-bit word per card. The higher-level methods
 * reach them through DpsBrd.Slot for the comma-joined slot names. The methods share one layout:
 * the serial number takes the 16 bytes from 0x0000, and a misc block of done mark, write count,
 * operator and date starts at 0x0010, with a copy 256 bytes higher at 0x0110. Calibration words
 * start at 0x1000, with a backup copy at 0x2000, 256 bytes per channel. Strings are stored as
 * ASCII, two characters per word, with the first character in the high byte and zero padding after
 * the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ErrorHandler.Models;
using Teldetra.Tools;
using System.Data;
using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using DpsCardInitialization;
using Ins.Resources;
namespace Teldetra.DpsBrd.Misc
{
    /// <summary>
    /// Every method here rethrows SITEException and passes any other exception to
    /// Diagnostics.ErrorLog.ReportStackTrace without rethrowing. After such a failure the caller
    /// gets whatever the out parameters held at that moment, usually the empty defaults created at
    /// the start of the method.
    /// </summary>
    public class DpsBrdEeprom
    {
        /// <summary>
        /// Sends the address and the value as the two inputs of DpsBrdEepromWrite to the handles
        /// and channels of the current cards, then calls Dps.Dps.Wait(5). Each write in the loops
        /// below is therefore followed by that wait before the next one is dispatched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(int byteAddress, int data)
        {
            try
            {
                ArrayList outputs = new ArrayList();
                ArrayList inputs = new ArrayList();
                inputs.Add(byteAddress);
                inputs.Add(data);
                FunctionDispatcher.DispatchFunction(DpsBrd.ChannelProperties.HandleList, DpsBrd.ChannelProperties.ChannelNoList, DpsBrd.ChannelProperties.CardCount, SmuCommand.DpsBrdEepromWrite, inputs, ref outputs, true);
                Dps.Dps.Wait(5);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Dispatches DpsBrdEepromRead with the address as its only input and takes the first
        /// output as a List&lt;int&gt;. The callers in this class treat the list's count as the
        /// number of cards and each entry as that card's 16-bit word at the address.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int byteAddress, out List<int> data)
        {
            // Assigned before the try so the out parameter holds an empty list even when the catch
            // below swallows an exception.
            data = new List<int>();
            try
            {
                ArrayList outputs = new ArrayList();
                ArrayList inputs = new ArrayList();
                inputs.Add(byteAddress);
                FunctionDispatcher.DispatchFunction(DpsBrd.ChannelProperties.HandleList, DpsBrd.ChannelProperties.ChannelNoList, DpsBrd.ChannelProperties.CardCount, SmuCommand.DpsBrdEepromRead, inputs, ref outputs, true);
                // If the first output is not a List<int>, the cast throws InvalidCastException,
                // which the general catch reports. If outputs is empty, the indexer throws
                // ArgumentOutOfRangeException, handled the same way.
                data = (List<int>)outputs[0];
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Write calibration data to EEPROM from csv files
        /// </summary>
        /// <param name="calDirectory">Calibration directory. It will determine which files should be used as calibration to EEPROM</param>
        /// <param name="backup">If write the backup calibration data</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteCsvCalibrationData(string calDirectory,bool backup)
        {
            try
            {
                CSVhelper csv = new CSVhelper();
                DataTable dtCal = new DataTable();
                // Each channel owns a 256-byte slice of the calibration area, so the channel
                // number is multiplied by this step.
                int stepNo = 256;
                int ch1addr = 0x1000;
                // Adds a trailing backslash so the serial number can be appended directly as the
                // file name.
                if (calDirectory.EndsWith("\\") != true)
                {
                    calDirectory = calDirectory + "\\";
                }
                // Checked first because the file name below is built from SerialNoList[0].
                if (DpsBrd.ChannelProperties.SerialNoList.Count == 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteCsvCalibrationData", string.Format(ErrorMessages.IsNullOrEmpty(), "Input parameter board's SN"));
                }
                // The CSV file is the card's own, so the data goes to one card at a time.
                if (DpsBrd.ChannelProperties.CardCount > 1)
                {
                    // A single CSV file is tied to one serial number, so more than one selected
                    // card is reported here.
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteCsvCalibrationData", string.Format(ErrorMessages.JustSupportOneCart(), "write calibration data", DpsBrd.ChannelProperties.CardCount));
                }
                // The file is looked up as directory plus first serial number plus ".csv". For
                // example, directory "C:\cal" and serial "AB12" give "C:\cal\AB12.csv".
                string calfile = calDirectory + DpsBrd.ChannelProperties.SerialNoList[0] + ".csv"; 
                if (File.Exists(calfile) != true)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteCsvCalibrationData", string.Format(ErrorMessages.NotExist(), "Calibration file " + calfile));
                }

                // Loads the file into dtCal. The rows are then read by column position, not by
                // header name.
                csv.csv2dt(calfile, 4, dtCal);
                for(int i=0;i<dtCal.Rows.Count;i++)
                {
                    // Column 0 holds the channel, column 1 the offset inside that channel's slice,
                    // and column 2 the 32-bit value. Each field may be hex or decimal text, as
                    // accepted by ParseHexOrDecimal.
                    int colChannel = 0;
                    int colPg = 1;
                    int colData = 2;
                    int chAddrOffset;
                    // With backup false, the rows go to the primary area at 0x1000. With backup
                    // true they go to 0x2000, the area that FactoryCalRecovery copies back to
                    // 0x1000.
                    if (backup == false)
                    {
                        chAddrOffset = ch1addr;
                    }
                    else
                    {
                        chAddrOffset = 0x2000;
                    }
                    // Example: channel 2 with a column-1 value of 0x10 on the primary area gives
                    // 0x1000 + 2*256 + 0x10 = 0x1210.
                    int byteAddress = chAddrOffset + Utilities.BitExtensions.ParseHexOrDecimal(dtCal.Rows[i][colChannel].ToString()) * stepNo + Utilities.BitExtensions.ParseHexOrDecimal(dtCal.Rows[i][colPg].ToString());
                    // The value is split into two words: the upper 16 bits go to byteAddress and
                    // the lower 16 bits to byteAddress + 2. A value of 0x00123456 is stored as
                    // 0x0012, then 0x3456.
                    int dataHigh = Utilities.BitExtensions.ParseHexOrDecimal(dtCal.Rows[i][colData].ToString()) >> 16;
                    // Math.Pow returns a double, so the remainder is computed in floating point
                    // and then cast back to int.
                    int dataLow = (int)(Utilities.BitExtensions.ParseHexOrDecimal(dtCal.Rows[i][colData].ToString()) % Math.Pow(2, 16));
                    // Each row costs two dispatched writes, and each write includes the wait in
                    // Write.
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(byteAddress, dataHigh);
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(byteAddress + 2, dataLow);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Get if the board calibration done
        /// </summary>
        /// <param name="isCalibration">A flag to indicate if the board is calibration done</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetCalibrationFlag(out List<bool> isCalibration)
        {
            // Starts with one false per slot name, so the caller still gets a flag list if reading
            // fails before the list is rebuilt below.
            isCalibration = new List<bool>();
            for (int i = 0; i < DpsBrd.ChannelProperties.SlotNameList.Count; i++)
            {
                isCalibration.Add(false);
            }
            try
            { 
                int eepromStartAddr = 0x0010;
                int dataSize = 4;
                List<byte> data = new List<byte>();
                int numberOfCards = 0;
                // Reads the two words at 0x0010 and 0x0012, where WriteCalMisc puts its done mark.
                for (int j = 0; j < dataSize / 2; j++)
                {
                    List<int> dataTemp = new List<int>();
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(eepromStartAddr + j * 2, out dataTemp);
                    // The card count comes from the size of each read result; the last read
                    // decides it.
                    numberOfCards = dataTemp.Count;
                    for (int i = 0; i < dataTemp.Count; i++)
                    {
                        // Bytes are appended word by word across cards, each card's high byte then
                        // low byte. With two cards the order is c0w0hi, c0w0lo, c1w0hi, c1w0lo,
                        // c0w1hi, c0w1lo, c1w1hi, c1w1lo.
                        data.Add((byte)((dataTemp[i] >> 8) & 0xff));
                        data.Add((byte)((dataTemp[i]) & 0xff));
                    }

                }
                // stepNo is the number of bytes one word adds across all cards, so card k's word j
                // starts at k*2 + stepNo*j. In the two-card example, card 1's second word starts
                // at 2 + 4 = 6.
                int stepNo = numberOfCards * 2;
                List<List<byte>> allSerial = new List<List<byte>>();
                for (int k = 0; k < numberOfCards; k++)
                {
                    List<byte> each = new List<byte>();
                    for (int j = 0; j < dataSize / 2; j++)
                    {
                        each.Add((byte)(data[k * 2 + stepNo * j]));
                        each.Add((byte)(data[k * 2 + stepNo * j + 1]));
                    }
                    allSerial.Add(each);
                }
                byte[] calChecker = Encoding.ASCII.GetBytes("Done");
                // The placeholder list is dropped and rebuilt with one flag per card actually
                // read. Its length can therefore differ from the slot-name count used above.
                isCalibration.Clear();
                for (int k = 0; k < numberOfCards; k++)
                {
                    // A card counts as calibrated only when all four bytes equal the ASCII bytes
                    // of "Done". A mark left by ClearCalMisc reads as 0x0F, 0xFF, 0xFF, 0xFF and
                    // fails the test.
                    if (allSerial[k][0] == calChecker[0] && allSerial[k][1] == calChecker[1] && allSerial[k][2] == calChecker[2] && allSerial[k][3] == calChecker[3])
                    {
                        isCalibration.Add(true);
                    }
                    else
                    {
                        isCalibration.Add(false);
                    }
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Read board's Serial number from eeprom. If serial number is none, it will return "" represent none
        /// </summary>
        /// <param name="serialNo">A list to save the serial number for each card</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadSerialNumber(out List<string> serialNo)
        {
            serialNo = new List<string>();
            try
            {
                int eepromStartAddr = 0x0000;
                // Covers 16 bytes, the eight words 0x0000 to 0x000E that WriteSerialNumber fills.
                int stepBlankByte = 16; //write extra to it will cover other's data	                
                List<byte> data = new List<byte>();
                int numberOfCards = 0;
                for (int j = 0; j < stepBlankByte / 2; j++)
                {
                    List<int> dataTemp = new List<int>();
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(eepromStartAddr + j * 2, out dataTemp);                    
                    // As in GetCalibrationFlag, the card count is the size of the last read
                    // result.
                    numberOfCards = dataTemp.Count;		            
                    for (int i = 0; i < dataTemp.Count; i++)
                    {
                        // Uses the same cross-card byte order as GetCalibrationFlag, here with
                        // eight words per card.
                        data.Add((byte)((dataTemp[i] >> 8) & 0xff));
                        data.Add((byte)((dataTemp[i]) & 0xff));
                    }
                }
                // Card i's word j has its high byte at i*2 + stepNo*j and its low byte one
                // position later.
                int stepNo = numberOfCards * 2;
                for (int i = 0; i < numberOfCards; i++)
                { 
                    List<byte> each = new List<byte>();
		            for (int j = 0; j < stepBlankByte/2; j++)
		            {
			            // The text ends at the first zero byte or any byte of 128 or more, so both
			            // zero padding and erased 0xFF bytes stop it. An erased serial area yields
			            // "", and stored bytes 'A', 'B', 0 yield "AB".
			            if (data[i*2+stepNo*j] == 0 || data[i*2+stepNo*j] >= 128) 
			            {
				            break;
			            }
			            else
			            {
				            each.Add(data[i*2+stepNo*j]);
			            }
			            if (data[i*2+stepNo*j+1] == 0 || data[i*2+stepNo*j+1] >= 128)
			            {
				            break;
			            }
			            else
			            {
				            each.Add(data[i*2+stepNo*j+1]);
			            }
		            }
		            // One string is added per card, in the order the read returned the words.
		            serialNo.Add(Convert.ToString(Encoding.ASCII.GetString(each.ToArray())));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Write calibration serial number to eeprom
        /// </summary>
        /// <param name="serialNo">The serial number will be writed to eeprom</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteSerialNumber(string serialNo)
        {
            try
            {
                int eepromStartAddr = 0x0000;
                // One serial number is written and then copied to every current slot's entry
                // below, so more than one selected card is reported.
                if (DpsBrd.ChannelProperties.CardCount > 1)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNumber", string.Format(ErrorMessages.JustSupportOneCart(), "write serial number", DpsBrd.ChannelProperties.CardCount));
                }
                int eepromSerialNoLength = 16;
                // Limits the serial to 16 characters. Shorter values are padded with zeros, which
                // is how ReadSerialNumber finds the end of the text.
                if (serialNo.Length > eepromSerialNoLength)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNumber", string.Format(ErrorMessages.StringLengthOutOfRange(), "serial number", serialNo, serialNo.Length, 1, eepromSerialNoLength));
                }
                if (eepromSerialNoLength % 2 != 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNumber", string.Format(ErrorMessages.SerialNoReserveSpaceNotEven(), eepromSerialNoLength));
                }

                // Encoding.ASCII replaces each character above 127 with '?'.
                byte[] serialToWrite = Encoding.ASCII.GetBytes(serialNo);
                byte[] serialWritebuff = new byte[eepromSerialNoLength];
                for (int i = 0; i < eepromSerialNoLength; i++)
                {
                    if (i < serialToWrite.Length)
                    {
                        serialWritebuff[i] = serialToWrite[i];
                    }
                    else
                    {
                        serialWritebuff[i] = 0;
                    }
                }
                int[] serialPair = new int[eepromSerialNoLength / 2];
                for(int i = 0;i < eepromSerialNoLength / 2;i++)
                {
                    // Pairs are packed with the first byte high: "AB" gives (0x41 << 8) + 0x42 =
                    // 0x4142 at address 0, and each padding pair gives 0x0000.
                    serialPair[i] = (serialWritebuff[i * 2] << 8) + serialWritebuff[i * 2 + 1];
                }
                for(int i = 0;i < serialPair.Length;i++)
                {
                    // All eight words from 0x0000 to 0x000E are written even for a short serial,
                    // so any longer previous value is fully overwritten.
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromStartAddr + i * 2, serialPair[i]);
                } 
                //refresh slot's serialnumber
                bool cannotfind = false;
                List<string> cannotfindlist = new List<string>();
                // After the EEPROM write, updates the cached serial in
                // CardInitializer.Cards.serialNoList for each current slot name found in its slot
                // list. This keeps that list in step with what was written.
                for (int i = 0; i < DpsBrd.ChannelProperties.SlotNameList.Count; i++)
                {
                    int index = CardInitializer.Cards.slotNameList.IndexOf(DpsBrd.ChannelProperties.SlotNameList[i]);
                    if (index == -1)
                    {
                        cannotfind = true;
                        cannotfindlist.Add(DpsBrd.ChannelProperties.SlotNameList[i]);
                    }
                    else
                    {
                        CardInitializer.Cards.serialNoList[index] = serialNo;
                    }
                }
                // Slot names missing from the initialized collection are reported together, after
                // every found slot has already been updated.
                if (cannotfind)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNumber", "can't find the write serial card's slot name " + string.Join(",", cannotfindlist) + " in intialized card collection. Refer to the initialized card slot : " + string.Join(",", CardInitializer.Cards.slotNameList));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Write the calibration done mark, write times, operator name and date to eeprom
        /// </summary>
        /// <param name="operatorName">The operator name that write in the caidration and recovery operator field</param>
        /// <param name="writeBackup">if write the backup</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteCalMisc(string operatorName, bool writeBackup)
        {
            try
            {
                // Only the presence of a serial number is checked; its value is not used in this
                // method.
                if (DpsBrd.ChannelProperties.SerialNoList.Count == 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNo", string.Format(ErrorMessages.IsNullOrEmpty(), "Input parameters board's SN"));
                }

                
                int eepromOperatorLength = 16; //write extra to it will cover other's data
                int eepromDateLength = 16; //write extra to it will cover other's data
                int eepromDoneMark = 16;

                // The primary block holds the done mark at 16 (0x0010), the write count at 20, the
                // operator at 22 to 37 and the date at 38 to 53. Each backup address is the
                // primary one plus 256.
                int opEepromTime = 20;
                int opEepromOP = 22;
                int opEepromDate = 38;
                // ReadCalMisc reads the backup count from address 276.
                int backupEepromTime = 276;
                int backupEepromDate = 294;
                int backupEepromDoneMark = 272;
                int backupEepromOP = 278;

                List<int> calExistTimes = new List<int>();
                // The constant is split into a high word at the mark address and a low word two
                // bytes later. These are the four bytes GetCalibrationFlag reads from 0x0010.
                int doneMark = 0x446F6E65;

                // With writeBackup false only the primary block is written. With it true, the
                // primary and backup blocks both get the same values.
                if (writeBackup == false)
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark, (doneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark + 2, (doneMark & 0x0000ffff));
                }
                else
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark, (doneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark + 2, (doneMark & 0x0000ffff));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromDoneMark, (doneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromDoneMark + 2, (doneMark & 0x0000ffff));
                }
                // The count is read from the primary block only, even when the backup is also
                // written, and only the first card's word is used.
                DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(opEepromTime, out calExistTimes);
                int writeTimes;
                // 0xFFFF is what an erased word or one reset by ClearCalMisc holds, so the count
                // restarts at 1. Otherwise the stored count plus one is written back, for example
                // 3 becomes 4.
                if (calExistTimes[0] == 0xffff)
                {
                    writeTimes = 1;
                }
                else
                {
                    writeTimes = calExistTimes[0] + 1;
                }
                if (writeBackup == false)
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(opEepromTime, writeTimes);
                }
                else
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(opEepromTime, writeTimes);
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromTime, writeTimes);
                }
                if (writeBackup == false)
                {
                    // An operator name longer than 16 characters goes to RaiseTwoStrings inside
                    // WriteStringToEeprom, after the mark and count have already been written.
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, opEepromOP, 0);
                }
                else
                {
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, opEepromOP, 0);
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, backupEepromOP, 0);
                }
                // en-US fixes the calendar used for formatting. The format "yyyyMMddHH:mm:ss" is
                // exactly 16 characters, so the date fills its field with no padding.
                CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
                string dateFormatStr = "yyyyMMddHH:mm:ss";
                // Local time from DateTime.Now is stored without any zone information.
                string currentDate = DateTime.Now.ToString(dateFormatStr, culture);
                if (writeBackup == false)
                {
                    this.WriteStringToEeprom(currentDate, eepromDateLength, opEepromDate, 0);
                }
                else
                {
                    this.WriteStringToEeprom(currentDate, eepromDateLength, opEepromDate, 0);
                    this.WriteStringToEeprom(currentDate, eepromDateLength, backupEepromDate, 0);
                }
               
                
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Read the board's calibration information.
        /// </summary>
        /// <param name="doneStatus">The calibration done mark stored in eeprom</param>
        /// <param name="operatorName">The operator  name</param>
        /// <param name="calDate">The calibration date</param>
        /// <param name="calTimes">How many times had been written to eeprom. It's mean how many times the board been recovery</param>
        /// <param name="tempChan">Always returned empty</param>
        /// <param name="readBackup">Read the recover info.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadCalMisc(out List<string> doneStatus, out  List<string> operatorName, out List<string> calDate, out int calTimes, out List<double> tempChan, bool readBackup)
        {
            doneStatus = new List<string>();
            operatorName = new List<string>();
            calDate = new List<string>();
            // Stays -1 if the method leaves before the count word is read, either early or through
            // a swallowed exception.
            calTimes = -1;
            tempChan = new List<double>();            
            try
            {
                if (DpsBrd.ChannelProperties.SerialNoList.Count == 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteSerialNo", string.Format(ErrorMessages.IsNullOrEmpty(), "Input parameters board's SN"));
                    // This return only happens if RaiseTwoStrings itself does not throw.
                    return;
                }
                int calDoneMarkLength = 4;
                int operaterLength = 16; //write extra to it will cover other's data
                int dateLength = 16; //write extra to it will cover other's data
                int eepromDoneMark;
                int opEepromOP;
                int opEepromDate;
                int opEepromTime;
                // readBackup selects the block at 0x0110 written by WriteCalMisc with writeBackup
                // true. Unlike WriteCalMisc, the count here is also taken from the backup block at
                // 276.
                if (readBackup == false)
                {
                    eepromDoneMark = 0x0010;
                    opEepromTime = 20;
                    opEepromOP = 22;
                    opEepromDate = 38;
                }
                else
                {
                    eepromDoneMark = 0x0110;
                    opEepromTime = 276;
                    opEepromOP = 278;
                    opEepromDate = 294;
                }


                // Each string comes from the first card only and keeps its raw bytes. Zero padding
                // becomes '\0' characters, and bytes above 127, such as erased 0xFF, decode as
                // '?'.
                this.ReadStringFromEeprom(out doneStatus, calDoneMarkLength, eepromDoneMark);

                List<int> calExistTimes = new List<int>();
                DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(opEepromTime, out calExistTimes);
                // This is the raw word of the first card, 0xFFFF (65535) after ClearCalMisc or on
                // an erased part.
                calTimes = calExistTimes[0];

                this.ReadStringFromEeprom(out operatorName, operaterLength, opEepromOP);

                this.ReadStringFromEeprom(out calDate, dateLength, opEepromDate);               

               
                
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }


        /// <summary>
        /// Write string to eeprom. It's support U.S.ASCII format
        /// </summary>
        /// <param name="name">the string you want to write</param>
        /// <param name="allBlanckSize">the string length you reserved in eeprom</param>
        /// <param name="eepromStartAddr">the start address to write</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void WriteStringToEeprom(string name, int allBlanckSize, int eepromStartAddr, int eepromBlockSkip = 0)
        {
            // Pads the ASCII bytes of name with zeros to allBlanckSize and packs them two per
            // word, first byte high. It then writes the words upward from eepromStartAddr.
            // Example: "Ann" with size 4 gives bytes 'A', 'n', 'n', 0 and writes 0x416E, then
            // 0x6E00 two bytes later.
            try
            {                
                // A name longer than the field goes to RaiseTwoStrings. A null name throws
                // NullReferenceException here, which the general catch reports.
                if (name.Length > allBlanckSize)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteStringToEeprom", string.Format(ErrorMessages.StringLengthOutOfRange(), "string", name, name.Length, 1, allBlanckSize));
                }
                // An odd size cannot be packed into whole words; the pairing loop uses
                // allBlanckSize / 2, which leaves out the last byte.
                if (allBlanckSize % 2 != 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.WriteStringToEeprom", string.Format(ErrorMessages.WriteStringToEepromSpaceNotEven(), allBlanckSize));
                }
                
                byte[] nameToWrite = Encoding.ASCII.GetBytes(name);
                byte[] sameBuff = new byte[allBlanckSize];
                for (int i = 0; i < allBlanckSize; i++)
                {
                    if (i < nameToWrite.Length)
                    {
                        sameBuff[i] = nameToWrite[i];
                    }
                    else
                    {
                        sameBuff[i] = 0;
                    }
                }
                int[] namePair = new int[allBlanckSize / 2];
                for (int i = 0; i < allBlanckSize / 2; i++)
                {
                    namePair[i] = (sameBuff[i * 2] << 8) + sameBuff[i * 2 + 1];
                }
                // Every word of the field is written, so leftover text from a longer earlier value
                // is cleared.
                for (int i = 0; i < namePair.Length; i++)
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromStartAddr + i * 2, namePair[i]);
                } 
                

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }


        /// <summary>
        /// Read string from eeprom. It's support U.S.ASCII format
        /// </summary>
        /// <param name="name">the string you want to read</param>
        /// <param name="allBlanckSize">the string length you reserved in eeprom</param>
        /// <param name="eepromStartAddr">the start address to read</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ReadStringFromEeprom(out List<string> name, int allBlanckSize, int eepromStartAddr)
        {
            // Reads allBlanckSize / 2 words, rounded up, from eepromStartAddr, taking the high
            // then the low byte of the first card's word. It returns a one-element list with the
            // ASCII decoding of exactly allBlanckSize bytes.
            name = new List<string>();
            try
            {
                List<byte> nameByLists = new List<byte>();
                int stepBlankByte = 0; //write extra to it will cover other's data	
		        // Odd sizes need one extra word; a size of 5 reads three words.
		        if (allBlanckSize%2==1)
		        {
                    stepBlankByte = allBlanckSize / 2 + 1;
		        }
		        else
		        {
                    stepBlankByte = allBlanckSize / 2;
		        }
                for (int j = 0; j < stepBlankByte; j++)
                {
                    List<int> datatemp = new List<int>();
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(eepromStartAddr + j * 2, out datatemp);
                    nameByLists.Add((byte)((datatemp[0] >> 8) & 0xff));
                    // For odd sizes the loop stops after the last word's high byte, so size 5
                    // yields hi0, lo0, hi1, lo1, hi2.
                    if (nameByLists.Count == allBlanckSize)
                    {
                        break;
                    }
                    nameByLists.Add((byte)((datatemp[0]) & 0xff));
                }
                // Padding and erased bytes are not trimmed; callers get the full field as
                // characters.
                name.Add(Convert.ToString(Encoding.ASCII.GetString(nameByLists.ToArray())));
                

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }

        /// <summary>
        /// Write factory calibration order redundancy to normal order
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FactoryCalRecovery()
        {
            // Copies the backup calibration area and the backup misc block over the primary ones,
            // one read and one write per word.
            try
            {
                int[] eepromCalRedundArea = new int[8];
                int[] eepromCalNormalArea = new int[8];
                int stepNo = 256;
                // Channel i's slice starts at 0x2000 + i*256 in the backup area and at 0x1000 +
                // i*256 in the primary area, the same slicing WriteCsvCalibrationData uses. For
                // example, channel 3 maps 0x2300 to 0x1300.
                for (int i = 0; i < 8; i++)
                {
                    eepromCalRedundArea[i] = 0x2000 + i * stepNo;
                }
                for (int i = 0; i < 8; i++)
                {
                    eepromCalNormalArea[i] = 0x1000 + i * stepNo;
                }
                for (int i = 0; i < 8; i++)
                {
                    // Copies 44 words per channel, offsets 0 to 86 of each slice; words further
                    // into a slice are not copied.
                    for (int j = 0; j < 44; j++)
                    {
                        List<int> changeOrder = new List<int>();
                        DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(eepromCalRedundArea[i] + j * 2, out changeOrder);
                        // Only the first card's word from each read is written back.
                        DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromCalNormalArea[i] + j * 2, changeOrder[0]);
                    }
                }
                // Copies 51 words from 0x0110 to 0x0174 onto 0x0010 to 0x0074. This covers the
                // done mark, count, operator and date that WriteCalMisc writes, plus the words
                // after them up to that limit. Together with the calibration loop, that is 403
                // reads and 403 writes.
                int eepromMisDoneMark = 0x0110;
                int eepromMis = 0x0010;
                for (int i = 0; i < 51; i++)
                {
                    List<int> changeOrder = new List<int>();
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Read(eepromMisDoneMark + i * 2, out changeOrder);
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromMis + i * 2, changeOrder[0]);
                }

            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }


        /// <summary>
        /// This will undo Calibration Status for Board.
        /// </summary>
        /// <param name="writeBackup">Determine if the backup area be cleared also.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearCalMisc(bool writeBackup)
        {
            // Puts the misc block into a not-done state. It writes mark words 0x0FFF and 0xFFFF, a
            // write count of 0xFFFF, an all-zero operator field and the current date. writeBackup
            // extends each of these writes to the backup block.
            try
            {
                if (DpsBrd.ChannelProperties.SerialNoList.Count == 0)
                {
                    Diagnostics.ErrorLog.RaiseTwoStrings("Dps8.ClearCalMisc", string.Format(ErrorMessages.IsNullOrEmpty(), "Input parameters board's SN"));
                }


                int eepromOperatorLength = 16; //write extra to it will cover other's data
                int eepromDateLength = 16; //write extra to it will cover other's data
                int eepromDoneMark = 16;

                int opEepromTime = 20;
                int opEepromOP = 22;
                int opEepromDate = 38;
                int backupEepromTime = 276;
                int backupEepromDate = 294;
                int backupEepromDoneMark = 272;
                int backupEepromOP = 278;

                // Split as 0x0FFF high and 0xFFFF low, so GetCalibrationFlag no longer finds its
                // expected bytes and reports the card as not calibrated.
                int notDoneMark = 0x0fffffff;

                if (writeBackup == false)
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark, (notDoneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark + 2, (notDoneMark & 0x0000ffff));
                }
                else
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark, (notDoneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(eepromDoneMark + 2, (notDoneMark & 0x0000ffff));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromDoneMark, (notDoneMark >> 16));
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromDoneMark + 2, (notDoneMark & 0x0000ffff));
                }
                // 0xFFFF is the value WriteCalMisc treats as no earlier write, so the next
                // WriteCalMisc stores a count of 1.
                int writeTimes = 0xffff;
                if (writeBackup == false)
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(opEepromTime, writeTimes);
                }
                else
                {
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(opEepromTime, writeTimes);
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList)).Eeprom.Write(backupEepromTime, writeTimes);
                }
                // An empty name writes 16 zero bytes, which ReadCalMisc returns as sixteen '\0'
                // characters.
                string operatorName = "";
                if (writeBackup == false)
                {
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, opEepromOP, 0);
                }
                else
                {
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, opEepromOP, 0);
                    this.WriteStringToEeprom(operatorName, eepromOperatorLength, backupEepromOP, 0);
                }
                CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
                string dateFormatStr = "yyyyMMddHH:mm:ss";
                // The date field still receives the time of clearing rather than being blanked.
                string currentDate = DateTime.Now.ToString(dateFormatStr, culture);
                if (writeBackup == false)
                {
                    this.WriteStringToEeprom(currentDate, eepromDateLength, opEepromDate, 0);
                }
                else
                {
                    this.WriteStringToEeprom(currentDate, eepromDateLength, opEepromDate, 0);
                    this.WriteStringToEeprom(currentDate, eepromDateLength, backupEepromDate, 0);
                }


            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception e)
            {
                Diagnostics.ErrorLog.ReportStackTrace(e);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>        
        public DpsBrdEeprom() { }
    }
}
