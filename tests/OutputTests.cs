/*
 * Tests of the output functions of the DPS driver. Each test drives a channel list through Dps8PI,
 * Dps.Channels or DpsBehaviors.Channels, then checks four things: the FPGA registers of each card,
 * the AD5560 registers of each card and chip, the per-channel dictionaries read back, and the
 * messages collected in Log. Channel n of a list lies on card (n-1)/8, chip (n-1)%8, and is named
 * "1.5:chip" on card 0 or "1.6:chip" on card 1. Many tests read a field with ExtractBits(high,
 * low): register 1 bit 11 holds the gate, register 2 bits 13..11 the current range, and register 3
 * bits 10..9 the merge role.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ErrorHandler.Models;
using Smu.Commands;
using Supply.Rails;
using Teldetra;
using Teldetra.Dps;
using Teldetra.DpsBehaviors;
using VoltageLimits;
using Utilities;
using Xunit;

namespace Dps8.Tests
{
    public class OutputTests : DriverTest
    {
        /// <summary>
        /// xUnit builds a new test class instance for every test, so this Dps8PI starts fresh in
        /// each test; the Dps and DpsBehaviors calls act on the same registers through other entry
        /// points.
        /// </summary>
        private readonly Dps8PI dps = new Dps8PI();

        [Fact]
        public void ConnectClosesTheSwitchesOfTheSelectedChannelsAndRestoresTheGate()
        {
            // 0x52C starts with every bit set so the test can see which bits Connect clears.
            // Channels 2 and 3 are chips 1 and 2 of card 0, so bits 1 and 2 clear and 0xFF becomes
            // 0xF9, while 0x500, 0x504 and 0x534 each receive that chip mask, 0x06.
            SetFpga(0, 0x52C, 0xFF);
            Assert.Equal(0, Dps.Channels("2:3").Connect());
            Assert.Equal(0x06, Fpga(0, 0x500));
            Assert.Equal(0x06, Fpga(0, 0x504));
            Assert.Equal(0x06, Fpga(0, 0x534));
            Assert.Equal(0xF9, Fpga(0, 0x52C));
            Assert.Equal(0, Ad5560(0, 1, 1).ExtractBits(11, 11));

            Dictionary<string, int> connected;
            // GetConnect reports one status code per channel; 3 is the code a plainly connected
            // channel shows here and in the disconnect test.
            dps.GetConnect("2:3", out connected);
            Assert.Equal(Keys(("1.5:1", 3), ("1.5:2", 3)), connected);
        }

        [Fact]
        public void ConnectWithOpenSenseReportsBothSenseBitsAndOpensTheSense()
        {
            // Register 0x43 of chip 0 is zeroed before connecting. Connect then returns 3 with
            // both sense alarms logged, closes no switch in 0x500 and sets bit 8 of register 3.
            SetAd5560(0, 0, 0x43, 0);
            Assert.Equal(3, Dps.Channels("1").Connect());
            Assert.Equal(0, Fpga(0, 0x500));
            Assert.Equal(1, Ad5560(0, 0, 3).ExtractBits(8, 8));
            Assert.Contains("Channel 1.5:0 open sense alarm", Log);
            Assert.Contains("Channel 1.5:0 DGS sense kelvin alarm", Log);
        }

        [Fact]
        public void ConnectHighSenseLeavesTheSenseSwitchClosedAndTheCalibrationSwitchOpen()
        {
            // Channel 10 (card 1, chip 1) is put in mode 1 before the high-sense connect of 9:10.
            // Only 1.6:1 fails, and the message lists both checked channels. Card 1 ends with 3 in
            // 0x500 and 0 in 0x504 and 0x52C, and 1.6:0 reports status 6.
            dps.SetMode("10", 1);
            dps.ConnectHighSense("9:10");
            Assert.Contains("Channel 1.6:1 failed to connect high sense. Checked channels: 1.6:0,1.6:1.", Log);
            Assert.Equal(3, Fpga(1, 0x500));
            Assert.Equal(0, Fpga(1, 0x504));
            Assert.Equal(0, Fpga(1, 0x52C));
            Dictionary<string, int> connected;
            dps.GetConnect("9", out connected);
            Assert.Equal(Keys(("1.6:0", 6)), connected);
        }

        [Fact]
        public void DisconnectOpensTheSwitches()
        {
            // After 1:2 are connected and 1 is disconnected, only bit 1 (channel 2) stays in 0x500
            // and 0x504, and bit 0 (channel 1) is set in 0x52C. The status of channel 1 becomes 4,
            // while channel 2 stays 3.
            dps.Connect("1:2");
            dps.Disconnect("1");
            Assert.Equal(0x02, Fpga(0, 0x500));
            Assert.Equal(0x02, Fpga(0, 0x504));
            Assert.Equal(0x01, Fpga(0, 0x52C));
            Dictionary<string, int> connected;
            dps.GetConnect("1:2", out connected);
            Assert.Equal(Keys(("1.5:0", 4), ("1.5:1", 3)), connected);
        }

        [Fact]
        public void SetVoltageWritesTheCodeAboveTheForceVoltageConstantAndGetVoltageConvertsItBack()
        {
            // '2,10' names chip 1 of each card. The expected code is the volts divided by Lsb plus
            // the offset 0x6200, and channel 1, not in the list, keeps 0 in register 8.
            dps.SetVoltage("2,10", 3.3);
            int code = (int)Math.Round(3.3 / Lsb + 0x6200);
            Assert.Equal(code, Ad5560(0, 1, 8));
            Assert.Equal(code, Ad5560(1, 1, 8));
            Assert.Equal(0, Ad5560(0, 0, 8));

            Dictionary<string, double> voltage;
            dps.GetVoltage("2", out voltage);
            Assert.Equal(3.3, voltage["1.5:1"], 3);
        }

        [Fact]
        public void SetVoltageReportsAVoltageOutsideMinus2To9p2()
        {
            // 9.2 V is the upper edge and raises no message from Dps8.SetVoltage; -2.1 V lies
            // below -2 V and is reported.
            dps.SetVoltage("1", 9.2);
            Assert.DoesNotContain("Dps8.SetVoltage", Log);
            dps.SetVoltage("1", -2.1);
            Assert.Contains("The voltage -2.1V is out of range: the channel 1 legal range is -2V to 9.2V.", Log);
        }

        [Fact]
        public void SetVoltageChecksTheRailLimitsThatSetRangeMinus2VPlus7VSets()
        {
            // Limiting the rails to N5V_P5V narrows the legal range to ±5.5 V, so 6 V is reported.
            // SetRangeMinus2VPlus7V then sets every upper limit of every card to 9.2 and every
            // lower limit to -2.
            VoltageRangeLimiter.SetLimit(new ArrayList { SupplyRailSelect.N5V_P5V }, SmuCommand.SetVoltageRange, out string info);
            dps.SetVoltage("1", 6);
            Assert.Contains("The voltage 6V is out of range: the channel 1 legal range is -5.5V to 5.5V.", Log);

            Dps.Channels("1").VoltageRange.SetRangeMinus2VPlus7V();
            Assert.All(VoltageRangeLimiter.UpperLimits, card => Assert.All(card, limit => Assert.Equal(9.2, limit)));
            Assert.All(VoltageRangeLimiter.LowerLimits, card => Assert.All(card, limit => Assert.Equal(-2, limit)));
        }

        [Fact]
        public void SetCurrentClampWritesBothClampsAndEnablesTheClamp()
        {
            // In the 25 mA range each clamp code is the current times the same factors, divided by
            // Lsb and offset by 32768. High goes to register 16 and low to register 13, bit 4 of
            // register 2 enables the clamp, and an empty Log shows that no message was raised.
            Dps.Channels("1").CurrentRange.Range25mA();
            dps.SetCurrentClamp("1", 0.02, -0.01);
            Assert.Equal((int)Math.Round(0.02 * 20 * 20 / Lsb + 32768), Ad5560(0, 0, 16));
            Assert.Equal((int)Math.Round(-0.01 * 20 * 20 / Lsb + 32768), Ad5560(0, 0, 13));
            Assert.Equal(1, Ad5560(0, 0, 2).ExtractBits(4, 4));
            Assert.Equal("", Log);

            Dictionary<string, double> high, low;
            DpsBehaviors.Channels("1").GetCurrentClamp(out high, out low);
            Assert.Equal(0.02, high["1.5:0"], 6);
            Assert.Equal(-0.01, low["1.5:0"], 6);
        }

        [Fact]
        public void SetCurrentClampReportsAnInvertedPairAClampOutsideTheRangeAndAnUnknownRange()
        {
            Dps.Channels("1:2").CurrentRange.Range25mA();
            // This one inverted pair raises two messages: the order check and the range check of
            // the high value.
            dps.SetCurrentClamp("1", -0.01, 0.02);
            Assert.Contains("The current clamp high value is less than the low value.", Log);
            Assert.Contains("CurrentClampHigh -10mA is out of range; within the 25mA current range it must lie between 26.25mA and 2.5mA.", Log);

            // Writing 7 << 11 puts range code 7 into bits 13..11 of register 2. Only codes 0 to 6
            // have named ranges, so the clamp of channel 2 cannot be converted.
            SetAd5560(0, 1, 2, 7 << 11);
            dps.SetCurrentClamp("2", 0.02, -0.02);
            Assert.Contains("Current range code 7 of channel 1.5:1 does not exist.", Log);
        }

        [Fact]
        public void SetCurrentRangeChoosesTheSmallestRangeThatHoldsTheCurrent()
        {
            // Each pair is a requested current and the code expected in bits 13..11. A current
            // equal to a range limit still fits (5 µA gives 0), 5.1 µA moves up to 1, the sign is
            // ignored (-250 µA gives 2), and just above 0.5 A gives 6. The read-back sees the last
            // code, 6.
            var cases = new[] { (5e-6, 0), (5.1e-6, 1), (-2.5e-4, 2), (2.5e-3, 3), (0.025, 4), (0.5, 5), (0.5000001, 6) };
            foreach (var (current, code) in cases)
            {
                dps.SetCurrentRange("3", current);
                Assert.Equal(code, Ad5560(0, 2, 2).ExtractBits(13, 11));
            }
            // Bits 13..12 of register 1 stay 0 through every range change.
            Assert.Equal(0, Ad5560(0, 2, 1).ExtractBits(13, 12));
            Dictionary<string, int> ranges;
            dps.GetCurrentRange("3", out ranges);
            Assert.Equal(Keys(("1.5:2", 6)), ranges);

            // A request of 1.2 A throws SITEException.
            Assert.Throws<SITEException>(() => dps.SetCurrentRange("3", 1.2));
        }

        [Fact]
        public void NamedCurrentRangesWriteTheirRangeCodes()
        {
            DpsCurrentRange ranges = Dps.Channels("4").CurrentRange;
            // The array order is the code order, so the index of each named range is the code it
            // must write to chip 3 of card 0.
            var named = new Action[] { ranges.Range5uA, ranges.Range25uA, ranges.Range250uA, ranges.Range2500uA, ranges.Range25mA, ranges.Range500mA, ranges.Range1200mA };
            for (int code = 0; code < named.Length; code++)
            {
                Dps.Channels("4");
                named[code]();
                Assert.Equal(code, Ad5560(0, 3, 2).ExtractBits(13, 11));
            }
        }

        [Fact]
        public void SetModeSetsTheForceAndMeterModeAndReportsAnUnknownCode()
        {
            Dictionary<string, int> force, meter;
            // Each case is a mode, the expected force flag and the four-bit field in bits 8..5 of
            // register 2 on channel 16 (card 1, chip 7). The meter mode read back is the low three
            // bits of that field: 0x9 gives 1 and 0xA gives 2.
            var cases = new[] { (0, 1, 0x9), (1, 1, 0xA), (2, 0, 0xA) };
            foreach (var (mode, forced, field) in cases)
            {
                dps.SetMode("1,16", mode);
                Assert.Equal(field, Ad5560(1, 7, 2).ExtractBits(8, 5));
                dps.GetForceMode("1,16", out force);
                Assert.Equal(Keys(("1.5:0", forced), ("1.6:7", forced)), force);
                dps.GetMeterMode("1", out meter);
                Assert.Equal(field & 7, meter["1.5:0"]);
            }

            // Mode 3 is reported and leaves 0xA, the field written by the last case.
            dps.SetMode("1", 3);
            Assert.Contains("Mode code 3 does not exist.", Log);
            Assert.Equal(0xA, Ad5560(0, 0, 2).ExtractBits(8, 5));
        }

        [Fact]
        public void ConnectAndHighImpedanceReportAConflictOfTheTwo()
        {
            // After channel 1 is set to mode 0, connecting 1:2 reports only channel 2 and lists
            // both checked channels. Setting mode 2 on the connected channel 1 then reports it,
            // checking only that channel.
            dps.SetMode("1", 0);
            dps.Connect("1:2");
            Assert.Contains("Channel 1.5:1 is connected while it is set to high impedance. Checked channels: 1.5:0,1.5:1.", Log);
            Assert.DoesNotContain("Channel 1.5:0 is", Log);

            dps.SetMode("1", 2);
            Assert.Contains("Channel 1.5:0 is connected while it is set to high impedance. Checked channels: 1.5:0.", Log);
        }

        [Fact]
        public void SetGateSwitchesTheGateAndReportsAnUnknownCode()
        {
            Dictionary<string, int> gate;
            // 5:6 are switched on and 7 stays off, so reading 5:7 shows the boundary of the list.
            dps.SetGate("5:6", 1);
            dps.GetGate("5:7", out gate);
            Assert.Equal(Keys(("1.5:4", 1), ("1.5:5", 1), ("1.5:6", 0)), gate);
            dps.SetGate("5", 0);
            Assert.Equal(0, Ad5560(0, 4, 1).ExtractBits(11, 11));

            // Code 2 is reported and does not touch the gate of channel 6, which stays 1.
            dps.SetGate("6", 2);
            Assert.Contains("Gate code 2 don't support.", Log);
            Assert.Equal(1, Ad5560(0, 5, 1).ExtractBits(11, 11));
        }

        [Fact]
        public void ResetPutsTheSelectedChannelsIntoStandby()
        {
            // Channels 1 and 3 are chips 0 and 2 of card 0, and both get the same register values.
            // 0x52C gets bits 0 and 2 (0x05), and chip 1 in between keeps 0 in register 1.
            Dps.Channels("1,3").Reset();
            foreach (int channel in new[] { 0, 2 })
            {
                Assert.Equal(0xDA00, Ad5560(0, channel, 1));
                Assert.Equal(0x8150, Ad5560(0, channel, 2));
                Assert.Equal(0x0180, Ad5560(0, channel, 3));
                Assert.Equal(0x6200, Ad5560(0, channel, 8));
                Assert.Equal(0xB473, Ad5560(0, channel, 16));
                Assert.Equal(0x4B8D, Ad5560(0, channel, 13));
            }
            Assert.Equal(0x05, Fpga(0, 0x52C));
            Assert.Equal(0, Ad5560(0, 1, 1));
        }

        [Fact]
        public void Merge2MakesTheMasterDriveItsSlaveAndMergeDisableReleasesThem()
        {
            // '1+2' is a merged pair and '5' a single channel. Master chip 0 gets 1 in bits 10..9
            // of register 3, and slave chip 1 gets 3 there with bit 15 of register 2 at 0. The
            // master's voltage register keeps 0x6200, and channel 5 is left at 0.
            Dps.Channels("1+2,5").Merge2();
            Assert.Equal(1, Ad5560(0, 0, 3).ExtractBits(10, 9));
            Assert.Equal(3, Ad5560(0, 1, 3).ExtractBits(10, 9));
            Assert.Equal(0, Ad5560(0, 1, 2).ExtractBits(15, 15));
            Assert.Equal(0x6200, Ad5560(0, 0, 8));
            Assert.Equal(0, Ad5560(0, 4, 3).ExtractBits(10, 9));

            // MergeDisable with the same list clears bits 10..9 on both chips of the pair.
            Dps.Channels("1+2,5").MergeDisable();
            Assert.Equal(0, Ad5560(0, 0, 3).ExtractBits(10, 9));
            Assert.Equal(0, Ad5560(0, 1, 3).ExtractBits(10, 9));
        }

        [Fact]
        public void Merge4SwitchesItsThreeSlavesOn()
        {
            // '13+14+15+16' is chips 4 to 7 of card 1. Chip 4 is the master with 1 in bits 10..9,
            // and each slave gets 3 there with bit 15 of register 2 set, unlike the slave of
            // Merge2.
            Dps.Channels("13+14+15+16").Merge4();
            Assert.Equal(1, Ad5560(1, 4, 3).ExtractBits(10, 9));
            for (int slave = 5; slave < 8; slave++)
            {
                Assert.Equal(3, Ad5560(1, slave, 3).ExtractBits(10, 9));
                Assert.Equal(1, Ad5560(1, slave, 2).ExtractBits(15, 15));
            }
        }
    }

    public class ChannelListTests : DriverTest
    {
        [Fact]
        public void AListNamesChannelsOverTheCardsInOrderEightToACard()
        {
            Dictionary<string, int> gate;
            // The colon range 5:7 is inclusive, and the keys keep list order. 9 and 16 land on
            // 1.6:0 and 1.6:7.
            DpsBehaviors.Channels("1,5:7,9,16").GetGate(out gate);
            Assert.Equal(new[] { "1.5:0", "1.5:4", "1.5:5", "1.5:6", "1.6:0", "1.6:7" }, gate.Keys);
        }

        [Theory]
        [InlineData("0", "The channel 0 is out of range. The legal range is 1 to 16.")]
        [InlineData("3:17", "The channel 17 is out of range.")]
        [InlineData("1,a", "The channel a is out of range.")]
        [InlineData("1+3", "Merged channels '1+3' must be 2 or 4 consecutive channels of one card.")]
        [InlineData("8+9", "Merged channels '8+9' must be 2 or 4 consecutive channels of one card.")]
        public void ABadListIsReportedAndSelectsNothing(string list, string report)
        {
            // Channel 1's gate is switched on first, so an unchanged bit proves the bad list
            // selected nothing. '1+3' is rejected as not consecutive, and '8+9' because 8 and 9
            // lie on different cards.
            new Dps8PI().SetGate("1", 1);
            new Dps8PI().SetGate(list, 0);
            Assert.Contains(report, Log);
            Assert.Equal(1, Ad5560(0, 0, 1).ExtractBits(11, 11));
        }

        [Fact]
        public void CardsOfAnotherHardwareVersionAreConvertedWithTheirOwnConstants()
        {
            // Setting 0x0C of card 1 to 1 before DPSInit.Init() makes that card convert with an
            // LSB of 5.125 × 2.5 / 65536 and an offset of 0x4500. Card 0 keeps Lsb and 0x6200.
            SetFpga(1, 0x0C, 1);
            DPSInit.Init();
            new Dps8PI().SetVoltage("1,9", 1.0);
            Assert.Equal((int)Math.Round(1.0 / Lsb + 0x6200), Ad5560(0, 0, 8));
            Assert.Equal((int)Math.Round(1.0 / (5.125 * 2.5 / 65536) + 0x4500), Ad5560(1, 0, 8));
        }
    }
}
