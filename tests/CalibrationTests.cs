/*
 * Checks that the DpsCalibration switch calls and the DPSSafety calls set the FPGA and AD5560
 * registers of the right card and channel. Channels are numbered 1 to 16 across the cards, 1 to 8
 * on 1.5 and 9 to 16 on 1.6, so "9" is card 1 channel 0 and "16" is card 1 channel 7.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DpsCardInitialization;
using RegisterTool;
using Teldetra.Calibration;
using Teldetra.Dps;
using Teldetra.DPSSafety;
using Utilities;
using Xunit;

namespace Dps8.Tests
{
    public class CalibrationTests : DriverTest
    {
        [Fact]
        public void KelvinAndSmuSwitchesFollowTheirCalls()
        {
            DpsCalibration calibration = DpsCalibration.Channels("9");
            calibration.SMUKelvinOn();
            DpsCalibration.Channels("9").ConnectSMU();
            // SMUKelvinOn sets 0x518 and ConnectSMU sets 0x520 and 0x51C, only on the card of
            // channel 9.
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Fpga(1, 0x518), Fpga(1, 0x520), Fpga(1, 0x51C) });
            Assert.Equal(0, Fpga(0, 0x518));
            DpsCalibration.Channels("9").SMUKelvinOff();
            DpsCalibration.Channels("9").DisconnectSMU();
            Assert.Equal(new[] { 0, 0, 0 }, new[] { Fpga(1, 0x518), Fpga(1, 0x520), Fpga(1, 0x51C) });
        }

        [Fact]
        public void SysFsConnectsThroughTheCalibrationBitOfTheSelectedChannels()
        {
            DpsCalibration.Channels("2").ConnectSysFS();
            // Channel "2" is card 0 channel 1, so only the middle of the three channels gets bit
            // 15 of AD5560 register 3.
            Assert.Equal(new[] { 0, 1, 0 }, Enumerable.Range(0, 3).Select(channel => Ad5560(0, channel, 3).ExtractBits(15, 15)));
            DpsCalibration.Channels("2").DisconnectSysFS();
            Assert.Equal(0, Ad5560(0, 1, 3).ExtractBits(15, 15));
        }

        [Fact]
        public void LocalDgsGndSwitchesTheGuardAndTheMaxSwitch()
        {
            DpsCalibration.Channels("1:2").LocalDGSGNDOn();
            // Register 3 of 1.5:1 reads 0x8080 with the guard on and 0x0080 with it off, so only
            // bit 15 changes.
            Assert.Equal(0x8080, Ad5560(0, 1, 3));
            Assert.Equal(1, Fpga(0, 0x528));
            Assert.Equal(255, MaxSwitch());

            DpsCalibration.Channels("1:2").LocalDGSGNDOff();
            Assert.Equal(0x0080, Ad5560(0, 1, 3));
            Assert.Equal(0, Fpga(0, 0x528));
            Assert.Equal(0, MaxSwitch());
        }

        private static int MaxSwitch()
        {
            // Writing 0x80000000 to 0x420 is a read command for word 0 of the MAX switch. Bit 31
            // asks for a read and bits 30:16, all zero here, give the word; the answer comes back
            // at 0x424.
            SetFpga(0, 0x420, unchecked((int)0x80000000));
            return Fpga(0, 0x424);
        }

        [Fact]
        public void EachInternalResistorHasItsOwnSelectBit()
        {
            // Each select must leave exactly its own bit in 0x510 of card 1.6, and Off must leave
            // 0.
            DpsInterCalResistor resistor = DpsCalibration.Channels("16").InterCalResistor;
            var resistors = new (Action select, int bit)[]
            {
                (resistor.Resistor100K, 0x10), (resistor.Resistor10K, 0x08), (resistor.Resistor1K, 0x04),
                (resistor.Resistor100, 0x02), (resistor.Resistor2, 0x01), (resistor.Off, 0x00)
            };
            foreach (var (select, bit) in resistors)
            {
                DpsCalibration.Channels("16");
                select();
                Assert.Equal(bit, Fpga(1, 0x510));
            }
        }
    }

    public class SafetyTests : DriverTest
    {
        [Fact]
        public void ShutDownPutsTheChannelsAndTheirGangSlavesIntoStandbyAndClearsTheGangs()
        {
            // "1+2" gangs channels 1 and 2, and "12+13+14+15" gangs card 1.6's channels 3 to 6.
            Dps.Channels("1+2,12+13+14+15").Merge2();
            // One mask per slot, bit n for channel n: 0x01 picks 1.5:0 and 0x08 picks 1.6:3, and
            // their gang slaves 1.5:1 and 1.6:4 to 6 go to standby with them.
            DPSSafety.Slot("1.5,1.6").ShutDown(new List<int> { 0x01, 0x08 });
            foreach (var (card, channel) in new[] { (0, 0), (0, 1), (1, 3), (1, 4), (1, 5), (1, 6) })
            {
                Assert.Equal(0xDA00, Ad5560(card, channel, 1));
                Assert.Equal(0x8150, Ad5560(card, channel, 2));
                Assert.Equal(0x6200, Ad5560(card, channel, 11));
            }
            // Channels outside both the gangs and the masks keep register 1 at 0.
            Assert.Equal(0, Ad5560(0, 2, 1));
            Assert.Equal(0, Ad5560(1, 7, 1));
            Assert.Empty(CardInitializer.ChannelProperties.Merger2MasterChannel);
            Assert.Empty(CardInitializer.ChannelProperties.Merger4SlaveChannel);
        }

        [Fact]
        public void AlarmCheckReportsTheActiveLowTemperatureAlarmsOfEveryCard()
        {
            string report;
            bool alarm;
            Assert.True(DPSSafety.Slot("1.5,1.6").AlarmCheck(out report, out alarm));
            Assert.False(alarm);
            Assert.Equal("", report);

            // Register 0x44 is active low, with 0xFF00 meaning no alarm. 0x4000 on 1.6:3 reports
            // "alarmed" and 0x8000 on 1.5:6 reports "alarmming".
            SetAd5560(1, 3, 0x44, 0x4000);
            SetAd5560(0, 6, 0x44, 0x8000);
            Assert.True(DPSSafety.Slot("1.5,1.6").AlarmCheck(out report, out alarm));
            Assert.True(alarm);
            // The report lists cards in slot order, not the order the alarms were set, joins its
            // lines with "\n", and AlarmCheck still returns true.
            Assert.Equal("Warning : DPS 1.5 channel 6 temperature is alarmming\nWarning : DPS 1.6 channel 3 temperature alarmed", report);
            Assert.Contains(report, Log);
        }
    }
}
