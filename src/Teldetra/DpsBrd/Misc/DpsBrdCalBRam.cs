/*
 * Reads and writes a board calibration memory through the shared function dispatcher, passing the
 * board's handle list, channel numbers and card count with each command. The CSV import reads the
 * single card's calibration file, which is named after its serial number. It turns each row into
 * an address and a value split into two 16-bit halves, and writes each row through the slot's BRAM
 * object. SITEException is rethrown to the caller, while any other exception is logged and
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;
using ErrorHandler;
using ErrorHandler.Models;
using Teldetra.DpsBrd;
using Teldetra.Resources;
using Teldetra.Tools;
using System.Data;

namespace Teldetra.DpsBrd.Misc
{
    public class DpsBrdCalBRam
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(int byteAddress, int dataHigh, int dataLow)
        {
            try
            {
                ArrayList retList = new ArrayList();
                ArrayList argList = new ArrayList();
                argList.Add(byteAddress);
                argList.Add(dataHigh);
                // The argument list holds two address/data pairs: the high half goes at
                // byteAddress and the low half two bytes further on.
                argList.Add(byteAddress + 2);
                argList.Add(dataLow);

                BoardControl.FunctionDispatcher.DispatchFunction(DpsBrd.ChannelProperties.HandleList, DpsBrd.ChannelProperties.ChannelNoList, DpsBrd.ChannelProperties.CardCount, Smu.Commands.SmuCommand.DpsBrdCalBDRamWrite, argList, ref retList, true);
            }
            catch (SITEException)
            {
                // Only SITEException reaches the caller; any other failure is just logged, so
                // Write returns normally after a failed dispatch.
                throw;
            }
            catch (Exception exception)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exception);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(int byteAddress, out List<int> data)
        {
            // Assigned before the try so the out parameter is an empty list if the dispatch, the
            // index or the cast below throws.
            data = new List<int>();
            try
            {
                ArrayList retList = new ArrayList();
                ArrayList argList = new ArrayList();
                argList.Add(byteAddress);

                BoardControl.FunctionDispatcher.DispatchFunction(DpsBrd.ChannelProperties.HandleList, DpsBrd.ChannelProperties.ChannelNoList, DpsBrd.ChannelProperties.CardCount, Smu.Commands.SmuCommand.DpsBrdCalBDRamRead, argList, ref retList, true);
                // A missing first entry or one that is not a List<int> throws here, is logged, and
                // leaves data empty.
                data = ((List<int>)retList[0]);
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exception);
            }
        }

        #region import dps8 csv file
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteCsvCalibrationData(string calDirectory)
        {
            try
            {
                CSVhelper csvTool = new CSVhelper();
                DataTable calData = new DataTable();
                // Row stride of the address map: each bit pattern value owns 256 consecutive
                // addresses, one per status value.
                int totalColNum = 256;
                // Ensures a trailing backslash so the serial number can be appended directly as
                // the file name.
                if (!calDirectory.EndsWith(@"\") == true)
                {
                    calDirectory += @"\";
                }

                if (DpsBrd.ChannelProperties.SerialNoList.Count == 0)
                {
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.WriteCsvCalibrationData", string.Format(ErrorMessages.IsNullOrEmpty(), "Input parameters SN"));
                    return;
                }
                // The CSV file is the card's own, so the data goes to one card at a time.
                if (DpsBrd.ChannelProperties.CardCount > 1)
                {
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.WriteCsvCalibrationData", string.Format(Ins.Resources.ErrorMessages.JustSupportOneCart(), "write calibration data", DpsBrd.ChannelProperties.CardCount));
                    return;
                }

                string filePath = calDirectory + DpsBrd.ChannelProperties.SerialNoList[0] + ".csv";
                if (File.Exists(filePath) == false)
                {
                    Diagnostics.ErrorLog.ReportStringPair("Dps8.WriteCsvCalibrationData", string.Format(ErrorMessages.NotExist(), "Calibration file " + filePath));
                    return;
                }

                csvTool.csv2dt(filePath, 4, calData);
                for (int row = 0; row < calData.Rows.Count; row++)
                {
                    int bitPatternCol = 0;
                    int calStatusCol = 1;
                    int valueCol = 2;

                    // Example: bit pattern 2 and status 5 give 0x1000 + 2 * 256 + 5 = 0x1205.
                    int byteAddress = (0x1000) + ((Utilities.BitExtensions.ParseHexOrDecimal(calData.Rows[row][bitPatternCol].ToString())) * totalColNum) + Utilities.BitExtensions.ParseHexOrDecimal(calData.Rows[row][calStatusCol].ToString());

                    // Example: value 0x12345 gives dataHigh 0x1 here and dataLow 0x2345 on the
                    // next line (0x12345 % 65536).
                    int dataHigh = Utilities.BitExtensions.ParseHexOrDecimal(calData.Rows[row][valueCol].ToString()) >> 16;
                    int dataLow = (int)(Utilities.BitExtensions.ParseHexOrDecimal(calData.Rows[row][valueCol].ToString()) % Math.Pow(2, 16));

                    // The CardCount check above means the joined slot name list refers to one
                    // card.
                    DpsBrd.Slot(string.Join(",", DpsBrd.ChannelProperties.SlotNameList.ToArray())).BRAM.Write(byteAddress, dataHigh, dataLow);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception exception)
            {
                Diagnostics.ErrorLog.ReportStackTrace(exception);
            }
        }
        #endregion

    }
}
