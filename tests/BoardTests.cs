/*
 * Exercises the board-level DpsBrd calls on the two simulated cards that DriverTest initializes,
 * named "1.5" and "1.6" and reached as card 0 and card 1. The calls cover serial numbers and
 * calibration records in EEPROM, recovery of the backup calibration, loading CSV calibration
 * tables into EEPROM and BRAM, and the calibration control registers. Each test gets its own
 * temporary folder for CSV files, and results are checked by reading EEPROM, BRAM and FPGA
 * registers back. A word read from several cards comes back as one list entry per selected card,
 * in slot order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ErrorHandler.Models;
using Teldetra.Constants;
using Teldetra.Dps;
using Teldetra.DpsBrd.Misc;
using Xunit;

namespace Dps8.Tests
{
    public class BoardTests : DriverTest
    {
        /// <summary>
        /// A fresh GUID per test instance keeps CSV files written by one test from being found by
        /// another.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dps8-" + Guid.NewGuid().ToString("N"));

        public BoardTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The driver looks the file up as serial number plus ".csv". Five header lines (title,
        /// serial number, two blank lines, column names) come before the data rows, each a channel,
        /// a page and a 32-bit value.
        /// </summary>
        private void WriteCsv(string serialNo, params string[] rows)
        {
            File.WriteAllLines(Path.Combine(folder, serialNo + ".csv"), new[] { "DPS8 calibration", serialNo, "", "", "Channel,Page,Data" }.Concat(rows));
        }

        /// <summary>
        /// Returns one word per selected card in slot order, so Eeprom("1.5,1.6", a) has two
        /// entries.
        /// </summary>
        private static List<int> Eeprom(string slots, int address)
        {
            List<int> data;
            DpsBrd.Slot(slots).Eeprom.Read(address, out data);
            return data;
        }

        [Fact]
        public void ASerialNumberWrittenToACardIsReadBackFoundAndShownByTheNextInit()
        {
            DpsBrd.Slot("1.6").Eeprom.WriteSerialNumber("SN-0001");
            // Two characters go in each 16-bit word with the first in the high byte, so seven
            // characters fill three words and the high byte of a fourth, and the word at 8 stays
            // 0.
            Assert.Equal(new[] { 0x534E, 0x2D30, 0x3030, 0x3100, 0 }, new[] { 0, 2, 4, 6, 8 }.Select(a => Eeprom("1.6", a)[0]));
            List<string> serials;
            DpsBrd.Slot("1.5,1.6").Eeprom.ReadSerialNumber(out serials);
            // Card 1.5 was never given a serial number, so its entry is the empty string.
            Assert.Equal(new[] { "", "SN-0001" }, serials);

            // FromSerialNo picks the card by its serial number, so the write reaches only card
            // 1.6, as the next check shows.
            DpsBrd.FromSerialNo("SN-0001").Eeprom.Write(0x40, 0x1234);
            Assert.Equal(new[] { 0, 0x1234 }, Eeprom("1.5,1.6", 0x40));

            // A new Init reads the serial numbers back from EEPROM and logs the card that has
            // none.
            DPSInit.Init();
            Assert.Equal(new[] { "", "SN-0001" }, DPSInit.Dps8CardInitializedCardCollection.serialNoList);
            Assert.Contains("serial number of card 1.5 is empty", Log);
        }

        [Fact]
        public void SerialNumbersAreWrittenOneCardAtATimeWithinSixteenCharacters()
        {
            // Writing one serial number to two cards is refused, and so is a 17-character serial,
            // whose failed write leaves the first EEPROM word at 0.
            Assert.Throws<SITEException>(() => DpsBrd.Slot("1.5,1.6").Eeprom.WriteSerialNumber("SN-0002"));
            SITEException error = Assert.Throws<SITEException>(() => DpsBrd.Slot("1.5").Eeprom.WriteSerialNumber("SN-0123456789ABCD"));
            Assert.Contains("is 17 characters long. The legal length is 1 to 16.", error.Message);
            Assert.Equal(0, Eeprom("1.5", 0)[0]);
            // A comma list of serial numbers is refused as well.
            Assert.Throws<SITEException>(() => DpsBrd.FromSerialNo("SN-1,SN-2"));
        }

        [Fact]
        public void CalMiscRoundTripsInTheMainAndBackupCopiesAndSetsTheCalibrationFlag()
        {
            DpsBrd.Slot("1.5").Eeprom.WriteSerialNumber("SN-5");
            // Card 1.6 has no serial number in this test, and WriteCalMisc on it throws.
            Assert.Throws<SITEException>(() => DpsBrd.Slot("1.6").Eeprom.WriteCalMisc("Ann", false));

            DpsBrd.Slot("1.5").Eeprom.WriteCalMisc("Ann", false);
            DpsBrd.Slot("1.5").Eeprom.WriteCalMisc("Bob", true);
            List<bool> calibrated;
            DpsBrd.Slot("1.5,1.6").Eeprom.GetCalibrationFlag(out calibrated);
            // After the writes, card 1.5 reads as calibrated while 1.6, never written, does not.
            Assert.Equal(new[] { true, false }, calibrated);

            List<string> done, name, date;
            int count;
            List<double> temperatures;
            // The name comes back padded with NUL characters, hence the TrimEnd, and the date
            // begins with today's yyyyMMdd.
            DpsBrd.Slot("1.5").Eeprom.ReadCalMisc(out done, out name, out date, out count, out temperatures, true);
            Assert.Equal(new[] { "Done" }, done);
            Assert.Equal("Bob", name[0].TrimEnd('\0'));
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), date[0].Substring(0, 8));
            // Each WriteCalMisc adds one to the count, so two writes give 2, read with either
            // value of the last argument.
            Assert.Equal(2, count);
            DpsBrd.Slot("1.5").Eeprom.ReadCalMisc(out done, out name, out date, out count, out temperatures, false);
            Assert.Equal(2, count);

            // ClearCalMisc drops the calibration flag and restarts the count, so the next write
            // gives 1.
            DpsBrd.Slot("1.5").Eeprom.ClearCalMisc(false);
            DpsBrd.Slot("1.5").Eeprom.GetCalibrationFlag(out calibrated);
            Assert.Equal(new[] { false }, calibrated);
            DpsBrd.Slot("1.5").Eeprom.WriteCalMisc("Cy", false);
            DpsBrd.Slot("1.5").Eeprom.ReadCalMisc(out done, out name, out date, out count, out temperatures, false);
            Assert.Equal(1, count);
        }

        [Fact]
        public void FactoryCalRecoveryCopiesTheBackupOverTheMainCalibration()
        {
            // The backup table sits 0x1000 above the main one, and the block at 0x110 sits 0x100
            // above 0x10. For example, the word at 0x2000 + 7 * 256 + 86 (0x2756) is copied to
            // 0x1756.
            DpsBrd.Slot("1.6").Eeprom.Write(0x2000 + 7 * 256 + 86, 0x0BAD);
            DpsBrd.Slot("1.6").Eeprom.Write(0x110 + 100, 0x0ACE);
            DpsBrd.Slot("1.6").Eeprom.FactoryCalRecovery();
            Assert.Equal(0x0BAD, Eeprom("1.6", 0x1000 + 7 * 256 + 86)[0]);
            Assert.Equal(0x0ACE, Eeprom("1.6", 0x10 + 100)[0]);
        }

        [Fact]
        public void CsvCalibrationDataLandsAtTheComputedEepromAndBramAddresses()
        {
            DpsBrd.Slot("1.5").Eeprom.WriteSerialNumber("SN-5");
            // Rows land at area + channel * 256 + page, high half first. "2,0x08,0x12345678" puts
            // 0x1234 at area + 0x208 and 0x5678 at area + 0x20A, and decimal "0,4,65537"
            // (0x00010001) puts 1 at both area + 4 and area + 6.
            WriteCsv("SN-5", "2,0x08,0x12345678", "0,4,65537");
            DpsBrd.Slot("1.5").Eeprom.WriteCsvCalibrationData(folder, false);
            DpsBrd.Slot("1.5").Eeprom.WriteCsvCalibrationData(folder + "\\", true);
            // After the two calls, one of them with a trailing separator on the folder, the 0x1000
            // and 0x2000 areas hold the same words.
            foreach (int area in new[] { 0x1000, 0x2000 })
            {
                Assert.Equal(new[] { 0x1234, 0x5678 }, new[] { Eeprom("1.5", area + 0x208)[0], Eeprom("1.5", area + 0x20A)[0] });
                Assert.Equal(new[] { 1, 1 }, new[] { Eeprom("1.5", area + 4)[0], Eeprom("1.5", area + 6)[0] });
            }

            // BRAM takes the same offsets above 0x1000, so channel 2 page 0x08 lands at 0x1208 and
            // 0x120A.
            DpsBrd.Slot("1.5").BRAM.WriteCsvCalibrationData(folder);
            List<int> high, low;
            DpsBrd.Slot("1.5").BRAM.Read(0x1208, out high);
            DpsBrd.Slot("1.5").BRAM.Read(0x120A, out low);
            Assert.Equal(new[] { 0x1234, 0x5678 }, new[] { high[0], low[0] });
            // Opening the CSV with FileShare.None succeeds only if the driver has closed it.
            new FileStream(Path.Combine(folder, "SN-5.csv"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            DpsBrd.Slot("1.6").Eeprom.WriteSerialNumber("SN-6");
            // With two cards selected the EEPROM load throws, while the BRAM load only logs the
            // same message; card 1.6 gets nothing in either store.
            SITEException error = Assert.Throws<SITEException>(() => DpsBrd.Slot("1.5,1.6").Eeprom.WriteCsvCalibrationData(folder, false));
            Assert.Contains("write calibration data supports one card at a time, but 2 cards are selected.", error.Message);
            DpsBrd.Slot("1.5,1.6").BRAM.WriteCsvCalibrationData(folder);
            Assert.Contains("write calibration data supports one card at a time", Log);
            Assert.Equal(0, Eeprom("1.6", 0x1208)[0]);
            DpsBrd.Slot("1.6").BRAM.Read(0x1208, out high);
            Assert.Equal(0, high[0]);
        }

        [Fact]
        public void MissingCalibrationFilesAndSerialNumbersAreReported()
        {
            // Card 1.5 has no serial number yet, so there is no file name to look for and the load
            // throws.
            Assert.Throws<SITEException>(() => DpsBrd.Slot("1.5").Eeprom.WriteCsvCalibrationData(folder, false));
            DpsBrd.Slot("1.5").Eeprom.WriteSerialNumber("SN-9");
            SITEException error = Assert.Throws<SITEException>(() => DpsBrd.Slot("1.5").Eeprom.WriteCsvCalibrationData(folder, false));
            Assert.Contains("SN-9.csv does not exist.", error.Message);
            // The BRAM load logs the missing file where the EEPROM load throws.
            DpsBrd.Slot("1.5").BRAM.WriteCsvCalibrationData(folder);
            Assert.Contains("SN-9.csv does not exist.", Log);
        }

        [Fact]
        public void BramWordsAreWrittenAsHighAndLowHalvesOnEverySelectedCard()
        {
            // Write(address, high, low) puts the high word at the address and the low word 2 bytes
            // above it, on each selected card.
            DpsBrd.Slot("1.5,1.6").BRAM.Write(0x1100, 0xABCD, 0x0123);
            List<int> high, low;
            DpsBrd.Slot("1.5,1.6").BRAM.Read(0x1100, out high);
            DpsBrd.Slot("1.5,1.6").BRAM.Read(0x1102, out low);
            Assert.Equal(new[] { 0xABCD, 0xABCD }, high);
            Assert.Equal(new[] { 0x0123, 0x0123 }, low);
        }

        [Fact]
        public void ReloadEnableAndDisableWriteTheCalibrationRegisters()
        {
            // Clearing 0x720 first shows that ReloadCalibration itself writes the 1.
            SetFpga(1, 0x720, 0);
            DpsBrd.Slot("1.6").ReloadCalibration();
            Assert.Equal(1, Fpga(1, 0x720));
            DpsBrd.Slot("1.6").CalibrationDisable();
            Assert.Equal(3, Fpga(1, 0x730));
            DpsBrd.Slot("1.6").CalibrationEnable();
            Assert.Equal(0, Fpga(1, 0x730));
            // Card 1.5 was not selected, so its 0x730 still holds the 3 that Init left there.
            Assert.Equal(3, Fpga(0, 0x730));
        }

        [Fact]
        public void InitLoadsTheCsvTableOfACalibratedCardWhoseFirmwareNeedsIt()
        {
            DpsBrd.Slot("1.6").Eeprom.WriteSerialNumber("SN-6");
            // Marks card 1.6 as calibrated through its EEPROM words at 0x10 and 0x12.
            DpsBrd.Slot("1.6").Eeprom.Write(0x10, 0x446F);
            DpsBrd.Slot("1.6").Eeprom.Write(0x12, 0x6E65);
            // Register 0x00 holds the firmware version that Init reads (0x20200312 by default), so
            // this gives card 1.6 an older firmware.
            SetFpga(1, 0x00, 0x20191017);

            DPSInit.Init();
            // With DPS8_CALDATA_DIR unset, the driver looks in its default CalData folder, finds
            // no file and marks neither card as having one.
            Assert.Contains("File C:\\SITE\\bin\\CalData\\SN-6.csv does not exist.", Log);
            Assert.Equal(new[] { false, false }, DPSInit.Dps8CardInitializedCardCollection.isCalFileExistingList);

            WriteCsv("SN-6", "3,0x10,0x00020003");
            Environment.SetEnvironmentVariable("DPS8_CALDATA_DIR", folder);
            DPSInit.Init();
            Assert.Equal(new[] { false, true }, DPSInit.Dps8CardInitializedCardCollection.isCalFileExistingList);
            // Row "3,0x10,0x00020003" is stored whole in CorrectValues under channel * 256 + page,
            // here 3 * 256 + 0x10 = 784, and 0x730 reads 0 after the load.
            Assert.Equal(0x00020003, CalibrationOffset.CorrectValues[Handle(1)][3 * 256 + 0x10]);
            Assert.Equal(0, Fpga(1, 0x730));
        }
    }
}
