/*
 * Tests of VerifyCode, the register-level tool. They cover raw FPGA and AD5560 reads and writes
 * through a card handle, card discovery with InitializeGtPhy, power switching, FIFO clearing, chip
 * and PCIe initialisation, file length and DMA transfers. Each test acts on Handle(0) or
 * Handle(1), the cards in slots 1.5 and 1.6, and checks results through the same register helpers
 * and Log as the output tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ErrorHandler.Models;
using Ins.Models;
using RegisterTool;
using Teldetra;
using Xunit;

namespace Dps8.Tests
{
    public class RegisterToolTests : DriverTest
    {
        [Fact]
        public void FpgaRegistersReadBackWhatWasWritten()
        {
            // The value written at 0x100 on card 1 reads back there, while card 0 still reads 0,
            // so registers are kept per card.
            VerifyCode.WritePCIERegister(Handle(1), 0x100, 0x5A5A);
            int value;
            VerifyCode.ReadPCIERegister(Handle(1), 0x100, out value);
            Assert.Equal(0x5A5A, value);
            VerifyCode.ReadPCIERegister(Handle(0), 0x100, out value);
            Assert.Equal(0, value);
        }

        [Fact]
        public void Ad5560RegistersOfOneChannelReadBackWhatWasWritten()
        {
            // The per-channel read gives 43 registers with register n at index n - 1. Register 5
            // is at index 4, and register 0x0B, which holds 0x6200 here, is at index 10.
            VerifyCode.WriteDPSRegister(Handle(0), 3, 5, 0xBEEF);
            int value;
            VerifyCode.ReadDPSRegister(Handle(0), 3, 5, out value);
            Assert.Equal(0xBEEF, value);
            List<int> registers;
            VerifyCode.ReadDPSRegisterPerChannel(Handle(0), 3, out registers);
            Assert.Equal(43, registers.Count);
            Assert.Equal(0xBEEF, registers[4]);
            Assert.Equal(0x6200, registers[10]);

            // Channel 9 is rejected with the message below.
            VerifyCode.WriteDPSRegister(Handle(0), 9, 5, 1);
            Assert.Contains("The channel no 9 is out of range. The legal range is 0 to 31.", Log);
        }

        [Fact]
        public void GetAlarmInformationGivesThirtyTwoClearWords()
        {
            int[] alarms;
            VerifyCode.GetAlarmInformation(Handle(0), out alarms);
            Assert.Equal(new int[32], alarms);
        }

        [Fact]
        public void InitializeGtPhyDescribesEveryCard()
        {
            // Writing 0xAA55AA55 to 0x00 of card 1 makes that card OFFLINE. The call still returns
            // 0 and lists both cards in slot order, with card 0's FPGA version and bus id.
            SetFpga(1, 0x00, unchecked((int)0xAA55AA55));
            List<CardInitialInfo> cards = null;
            Assert.Equal(0, VerifyCode.InitializeGtPhy(0x10011701, ref cards));
            Assert.Equal(new[] { "ONLINE", "OFFLINE" }, cards.Select(card => card.Mode));
            Assert.Equal(new[] { "1.5", "1.6" }, cards.Select(card => card.SlotName));
            Assert.Equal(new[] { Handle(0), Handle(1) }, cards.Select(card => card.Handle));
            Assert.Equal(0x20200312, cards[0].FpgaVersion);
            Assert.Equal(0x40500000, cards[0].BusId);

            int count = -1;
            List<int> versions = new List<int>();
            List<string> modes = new List<string>(), slots = new List<string>(), power = new List<string>();
            List<uint> handles = new List<uint>();
            // The overload with separate lists fills one entry per card. Clearing 0x508 of card 1
            // makes its power read OFF, and count becomes 2.
            SetFpga(1, 0x508, 0);
            VerifyCode.InitializeGtPhy(0x10011701, ref count, ref versions, ref modes, ref slots, ref handles, ref power);
            Assert.Equal(new[] { "ONLINE", "OFFLINE" }, modes);
            Assert.Equal(new[] { "ON", "OFF" }, power);
            Assert.Equal(new[] { "1.5", "1.6" }, slots);
            Assert.Equal(2, handles.Count);
            Assert.Equal(2, count);
        }

        [Fact]
        public void PowerOffClearsThePowerEnablesAndPowerOnSetsThem()
        {
            // Power-off zeroes 0x508 and 0x524 on both cards, after which a gate change is refused
            // with a not-powered message; power-on writes 0xFF and 1 back.
            VerifyCode.DPSPowerOff();
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Fpga(0, 0x508), Fpga(0, 0x524), Fpga(1, 0x508), Fpga(1, 0x524) });
            new Dps8PI().SetGate("1", 1);
            Assert.Contains("Card 1.5 is not powered on or not initialized.", Log);

            VerifyCode.DPSPowerOn();
            Assert.Equal(new[] { 0xFF, 1 }, new[] { Fpga(1, 0x508), Fpga(1, 0x524) });
        }

        [Fact]
        public void ClearSubRegisterReadFifoEmptiesTheAd5560Fifo()
        {
            // 0x30 is loaded with bit 31, bit 23 and the value 5 from bit 16 up; 0x3C reads 0
            // before the clear and 1 after it.
            SetFpga(0, 0x30, unchecked((int)0x80000000) | 1 << 23 | 5 << 16);
            Assert.Equal(0, Fpga(0, 0x3C));
            VerifyCode.ClearSubRegisterReadFIFO();
            Assert.Equal(1, Fpga(0, 0x3C));
        }

        [Fact]
        public void InitialChipRegisterWritesTheTrimCodes()
        {
            // Zeroing register 0x0B of chip 6 on card 1 first shows that InitialChipRegister
            // itself writes 0x6200 there.
            VerifyCode.WriteDPSRegister(Handle(1), 6, 0x0B, 0);
            VerifyCode.InitialChipRegister();
            Assert.Equal(0x6200, Ad5560(1, 6, 0x0B));
        }

        [Fact]
        public void InitPcieRegisterReloadsTheCalibrationAndWaitsForIt()
        {
            // With 0x720 cleared, InitPCIERegister sets it and 0x10 to 1. Clearing 0x724 instead
            // makes the call throw SITEException.
            SetFpga(0, 0x720, 0);
            VerifyCode.InitPCIERegister();
            Assert.Equal(1, Fpga(0, 0x720));
            Assert.Equal(1, Fpga(0, 0x10));

            SetFpga(0, 0x724, 0);
            Assert.Throws<SITEException>(() => VerifyCode.InitPCIERegister());
        }

        [Fact]
        public void GetFileLengthGivesTheLengthOrZeroForAMissingFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[12]);
            Assert.Equal(12L, VerifyCode.GetFileLength(file));
            // A file that may only be read: another reader holds it open, sharing reading alone.
            using (File.OpenRead(file))
            {
                Assert.Equal(12L, VerifyCode.GetFileLength(file));
            }
            File.Delete(file);
            // After the file is deleted the length is 0, and a FileNotFoundException is written to
            // Log.
            Assert.Equal(0L, VerifyCode.GetFileLength(file));
            Assert.Contains("FileNotFoundException", Log);
        }

        [Fact]
        public void DmaReadGivesBackWhatDmaWriteStored()
        {
            // Addresses count bytes and each word is four bytes. Reading three words from 0x1004
            // returns the second and third written words, then 0 past the end.
            VerifyCode.DMAWrite(Handle(1), 0x1000, new List<uint> { 1, 2, 0xFFFFFFFF });
            List<uint> data = null;
            VerifyCode.DMARead(Handle(1), 0x1004, ref data, 3);
            Assert.Equal(new uint[] { 2, 0xFFFFFFFF, 0 }, data);

            string file = Path.Combine(Path.GetTempPath(), "dps8-dma-" + Handle(1) + ".bin");
            // DmaHelper writes each word big-endian to the given file, so 0x01020304 becomes 1, 2,
            // 3, 4. A read-back copy named with 'RB' before the extension must match it byte for
            // byte.
            DmaTransfer.DmaHelper.DmaWrite((uint)Handle(1), 0x2000, new List<uint> { 1, 0x01020304 }, file);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 1, 2, 3, 4 }, File.ReadAllBytes(file));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.ChangeExtension(file, null) + "RB.bin"));
            File.Delete(file);
            File.Delete(Path.ChangeExtension(file, null) + "RB.bin");
        }
    }
}
