/*
 * Exercises measurement through Dps8PI, Dps, DpsBehaviors and DpsDiag by presetting FPGA result
 * registers, DMA memory and AD5560 alarm registers on card 1.5, then checking converted values,
 * status masks and log text. Readings are 18-bit two's complement codes at 10 V per 131072 codes,
 * which Volts mirrors. Each channel's result register sits 4 bytes above the previous one,
 * starting at 0x200. DiagnosticTests first puts all 16 channels in voltage mode, and each
 * diagnostic must leave that mode in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ChannelConversion;
using ChannelMeter;
using Device.GainTables;
using ErrorHandler.Models;
using MeterAcquisition;
using RegisterTool;
using Teldetra;
using Teldetra.Dps;
using Teldetra.DpsBehaviors;
using Teldetra.DpsDiag;
using Utilities;
using VoltageConversion;
using Xunit;

namespace Dps8.Tests
{
    public class MeasureTests : DriverTest
    {
        private readonly Dps8PI dps = new Dps8PI();

        /// <summary>
        /// For example, 26214 gives about 2.0 V and 0x8000 gives 2.5 V.
        /// </summary>
        private static double Volts(int code) => code * 10.0 / 131072;

        [Fact]
        public void GetResultReadsTheVoltageOfEachChannel()
        {
            dps.SetMode("1:2", 1);
            SetFpga(0, 0x200, 26214);
            // 0x3FFFF has bit 17 set, so it decodes as -1 rather than 262143.
            SetFpga(0, 0x204, 0x3FFFF);
            Dictionary<string, double> result;
            Assert.Equal(0, Dps.Channels("1:2").GetResult(out result));
            // Channel "1" is 1.5:0, read from 0x200, and channel "2" is 1.5:1, read from 0x204.
            Assert.Equal(Keys(("1.5:0", Volts(26214)), ("1.5:1", Volts(-1))), result);
        }

        [Fact]
        public void GetResultConvertsCurrentWithTheRangeAndForceVoltageConstant()
        {
            dps.SetMode("9", 0);
            Dps.Channels("9").CurrentRange.Range25mA();
            SetFpga(1, 0x200, 40000);
            Dictionary<string, double> result;
            dps.GetResult("9", out result);
            // Current is the measured volts less the force offset of Lsb * (32768 - 0x6200),
            // divided by 20 * 20 for this range. 40000 gives 3.0517578125 V, the offset is 7680 *
            // Lsb = 3.0029296875 V, and 0.048828125 / 400 is 0.0001220703125 A.
            Assert.Equal((Volts(40000) - Lsb * (32768 - 0x6200)) / (20 * 20), result["1.6:0"], 12);
        }

        [Fact]
        public void GetResultReturnsTheSenseChecksAsAStatusMask()
        {
            dps.SetMode("1:2", 1);
            SetAd5560(0, 1, 0x43, 0xFF00 & ~(1 << 9) & ~(1 << 15));
            Dictionary<string, double> result;
            // Clearing the active-low bits 9 and 15 of 1.5:1's alarm register 0x43 makes GetResult
            // return 12 and log those two alarms.
            Assert.Equal(12, Dps.Channels("1:2").GetResult(out result));
            Assert.Contains("Channel 1.5:1 current clamp alarm", Log);
            Assert.Contains("Channel 1.5:1 over temperature alarm", Log);
            Assert.DoesNotContain("open sense alarm", Log);
        }

        [Fact]
        public void GetResultReportsDisabledAndMixedMeterModes()
        {
            SetAd5560(0, 0, 2, 0x100);
            Dictionary<string, double> result;
            dps.GetResult("1", out result);
            // With bit 8 set in AD5560 register 2, the meter output is off and the channel's
            // result is 9.9e37.
            Assert.Equal(9.9e37, result["1.5:0"]);

            // 0x040 leaves 1.5:0 in voltage meter mode while channel 2 is set to current, so
            // reading both logs the conflict; the disabled message comes from the read before.
            SetAd5560(0, 0, 2, 0x040);
            dps.SetMode("2", 0);
            dps.GetResult("1:2", out result);
            Assert.Contains("The measure output of channel 1.5:0 is disabled.", Log);
            Assert.Contains("Channels in different meter modes cannot be read at once: channel '1.5:0' meter mode is Voltage,channel '1.5:1' meter mode is Current.", Log);
        }

        [Fact]
        public void TriggeredCaptureConvertsTheDmaBlockOfEachChannelsLane()
        {
            // 0x230 holds the hardware average, here 2, and 0x904 starts at 1 and must read 0xFF
            // after the capture.
            SetFpga(0, 0x904, 1);
            SetFpga(0, 0x600, 0x3);
            SetFpga(0, 0x60C, 0x3);
            SetFpga(0, 0x230, 2);
            SetFpga(0, 0x65C, 4);
            SetFpga(0, 0x660, 4);
            // A sample word carries bit 25 plus the 18-bit code in its low bits.
            uint Sample(int code) => 0x02000000u | (uint)code;
            // Each block holds frames of eight words, one per channel. Channel 0 takes words 0 and
            // 8 of the block at 0 (1000 and 2000), and channel 1 takes words 1 and 9 of the block
            // at 1 << 23 (0x3FFFF - 1 and 0x3FFFF - 9, read as -2 and -10).
            VerifyCode.DMAWrite(Handle(0), 0, new uint[16].Select((word, i) => i % 8 == 0 ? Sample(1000 * (i / 8 + 1)) : 0).ToList());
            VerifyCode.DMAWrite(Handle(0), 1 << 23, new uint[16].Select((word, i) => i % 8 == 1 ? Sample(0x3FFFF - i) : 0).ToList());

            Dictionary<string, List<double>> results;
            Assert.Equal(0, Dps.Channels("1:2").GetResult(out results, 2));
            Assert.Equal(new[] { Volts(1000), Volts(2000) }, results["1.5:0"]);
            Assert.Equal(new[] { Volts(-2), Volts(-10) }, results["1.5:1"]);
            Assert.Equal(0xFF, Fpga(0, 0x904));
            Assert.Equal("", Log);
        }

        [Fact]
        public void TriggeredCaptureReportsDisabledAndBusyLanesAndBadSizes()
        {
            Dictionary<string, List<double>> results;
            // The last argument is a timeout in seconds. 0.001 returns at once, while with 0x600
            // at 1 channel 4 waits the full 0.1 s before reporting busy.
            Dps.Channels("3").GetResult(out results, 1, 0, 0.001);
            Assert.Contains("get trigger data, but the trigger mode is disable", Log);

            SetFpga(0, 0x600, 1);
            Stopwatch busy = Stopwatch.StartNew();
            Dps.Channels("4").GetResult(out results, 1, 0, 0.1);
            Assert.True(busy.ElapsedMilliseconds >= 100);
            Assert.Contains("trigger capture is busy", Log);

            // 5001 in the hardware average register is out of range.
            SetFpga(0, 0x230, 5001);
            Dps.Channels("3").GetResult(out results, 1, 0, 0.001);
            Assert.Contains("FPGA Hardware average 5001 is out of range at slot 1.5", Log);

            // 262144 samples pass, and 262145 is logged as out of range.
            DpsTriggerValidation.TriggerValidator.CheckSampleCountLimit(new List<int> { Handle(0) }, new List<List<int>> { new List<int> { 0, 1 } },
                new Dictionary<string, string>(), new List<List<int>> { new List<int> { 262144, 262145 } });
            Assert.Contains("Trigger sample count 262145 is out of range.", Log);

            // These sizes are refused with an exception instead of a log line.
            Assert.Throws<SITEException>(() => Dps.Channels("3").GetResult(out results, 0));
            Assert.Throws<SITEException>(() => Dps.Channels("3").GetResult(out results, 262000, 145));
        }

        [Fact]
        public void SamplesDecodeTheirEighteenBitFieldAsTwosComplementAndEachBandItsOwnFrames()
        {
            List<List<double>> volts;
            // 0x3FFFF and 0x20000 have bit 17 set and decode as -1 and -131072, while 5 stays 5.
            SampleConverter.ConvertSignedSamples(new List<List<int>> { new List<int> { 0x3FFFF, 0x20000, 5 } }, new List<int> { 0 }, out volts);
            Assert.Equal(new[] { 0x3FFFF, 0x20000, 5 }.Select(code => SampleConverter.DecodeRawValue((uint)code, GainTables2.SecondaryGains[0])), volts[0]);
            Assert.Equal(VoltageCodeConverter.RawCodeToVolts(0x3FFFF), VoltageCodeConverter.RawCodeToVolts(-1));

            ChannelMeterState.Initialize(new List<int> { Handle(0) }, new List<List<int>> { new List<int> { 1 } });
            int[][] frames = { Enumerable.Range(0, 32).Select(i => 0x02000000 | i).ToArray() };
            Dictionary<int, Dictionary<string, List<double>>> bands;
            // Frames are eight words, so channel 1 takes every eighth word from word 1. Two
            // samples per band and two bands give words 1 and 9 to band 0 and words 17 and 25 to
            // band 1.
            MeterDataLoader.ReadAllSampleSets(2, 2, new List<List<int>> { new List<int> { 0 } }, frames, new List<int> { 0 }, out bands);
            Func<int, double> sample = code => SampleConverter.DecodeRawValue((uint)code, GainTables2.SecondaryGains[0]);
            Assert.Equal(new[] { sample(1), sample(9) }, bands[0]["1.5:1"]);
            Assert.Equal(new[] { sample(17), sample(25) }, bands[1]["1.5:1"]);
        }

        [Fact]
        public void GetTemperatureByGpoReadsTheFlagOfEachChannel()
        {
            Dps.Channels("1").CurrentRange.Range25uA();
            // Bit 11 of register 3 is read as the flag. 1.5:1 has it and gives 1.0, 1.5:0 gives
            // 0.0, and afterwards register 3 of 1.5:1 reads 0.
            SetAd5560(0, 1, 3, 1 << 11);
            Dictionary<string, double> flags;
            Dps.Channels("1:2").Meter.GetTemperatureByGPO(out flags);
            Assert.Equal(Keys(("1.5:0", 0.0), ("1.5:1", 1.0)), flags);
            Assert.Equal(0, Ad5560(0, 1, 3));
        }

        [Fact]
        public void GetAlarmStatusMasksTheAlarmsOfEachChannel()
        {
            SetAd5560(0, 1, 0x43, 0xFF00 & ~(1 << 13) & ~(1 << 15));
            int status;
            Dictionary<string, int> channels;
            Dps.Channels("1:2").GetAlarmStatus(out status, out channels);
            // Clearing bits 13 and 15 of 1.5:1's alarm register 0x43 gives that channel mask 9,
            // 1.5:0 reports 0, and the overall status equals the alarming channel's 9.
            Assert.Equal(9, status);
            Assert.Equal(Keys(("1.5:0", 0), ("1.5:1", 9)), channels);
        }

        [Fact]
        public void ClearAlarmReadsTheAlarmRegisterOfEverySelectedChannel()
        {
            // Every simulated alarm register starts at no alarm, so clearing all 16 channels logs
            // nothing.
            DpsBehaviors.Channels("1:16").ClearAlarm();
            Assert.Equal("", Log);
        }
    }

    public class DiagnosticTests : DriverTest
    {
        public DiagnosticTests()
        {
            // With every channel in voltage mode and 0x8000 in card 1.5's first result register,
            // each diagnostic reading of 1.5:0 is 2.5 V.
            new Dps8PI().SetMode("1:16", 1);
            SetFpga(0, 0x200, 0x8000);
        }

        private static void AssertModeRestored()
        {
            // Bits 8 to 5 of register 2 read 0xA in the voltage mode the constructor set; checking
            // the first and last channel shows both cards were restored.
            Assert.Equal(0xA, Ad5560(0, 0, 2).ExtractBits(8, 5));
            Assert.Equal(0xA, Ad5560(1, 7, 2).ExtractBits(8, 5));
        }

        [Fact]
        public void GetTemperatureReadsEveryTemperatureSensorInTsenseMode()
        {
            Dictionary<string, Dictionary<string, double>> temperatures;
            DpsDiag.Channels("1").GetTemperature(out temperatures);
            Assert.Equal(24, temperatures["1.5:0"].Count);
            // A reading of 2.5 V becomes (2.5 - 1.54) / 0.0047 + 25, about 229.3.
            Assert.Equal((2.5 - 1.54) / 0.0047 + 25, temperatures["1.5:0"]["CoolBlock_p25mA"], 9);
            // After the call, bits 11 to 7 of register 7 hold 31.
            Assert.Equal(31, Ad5560(0, 0, 7).ExtractBits(11, 7));
            AssertModeRestored();
        }

        [Fact]
        public void GetTsenseMeasoutReadsEveryChannelOfASlot()
        {
            Dictionary<string, double> temperatures;
            DpsDiag.Slot("1.5").GetTSENSEMeasout(out temperatures);
            Assert.Equal(8, temperatures.Count);
            Assert.Equal((2.5 - 1.54) / 0.0047 + 25, temperatures["1.5:0"], 9);
            AssertModeRestored();
        }

        [Fact]
        public void GetDiagAReadsEveryLowBlock()
        {
            Dictionary<string, Dictionary<string, double>> values;
            DpsDiag.Channels("1").GetDiagA(out values);
            Assert.Equal(12, values["1.5:0"].Count);
            Assert.Equal(2.5, values["1.5:0"]["MeasureBlock_MV"]);
            // After the call, bits 15 to 12 of register 7 hold 15.
            Assert.Equal(15, Ad5560(0, 0, 7).ExtractBits(15, 12));
            AssertModeRestored();
        }

        [Fact]
        public void GetDiagBReadsEveryHighBlock()
        {
            Dictionary<string, Dictionary<string, double>> values;
            DpsDiag.Channels("1,16").GetDiagB(out values);
            Assert.Equal(2.5, values["1.5:0"]["DacBlock_DGSDac"]);
            // Card 1.6's result registers were never set, so 1.6:7 reads 0.0.
            Assert.Equal(0.0, values["1.6:7"]["ForceAmp_Disable"]);
            AssertModeRestored();
        }

        [Fact]
        public void GetKSenseAndGetDutGndSenseTakeOneReadingEach()
        {
            Dictionary<string, Dictionary<string, double>> kelvin, ground;
            DpsDiag.Channels("1").GetKSense(out kelvin);
            DpsDiag.Channels("1").GetDUTGNDSense(out ground);
            Assert.Equal(2.5, kelvin["1.5:0"]["KSENSE"]);
            Assert.Equal(2.5, ground["1.5:0"]["DUTGND"]);
            AssertModeRestored();
        }
    }
}
