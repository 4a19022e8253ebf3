/*
 * Checks what DPSInit.Init and the Dps8InitPI plug-in find and report on the simulated cards in
 * slots 5 and 6. It also covers how a missing slot and a calibration load that never ends are
 * reported, and the offset DAC trim that Init writes for each hardware version.
 */
using System;
using System.IO;
using ErrorHandler.Models;
using Ins.GtPhy;
using Ins.Models;
using Teldetra;
using Teldetra.Dps;
using Xunit;

namespace Dps8.Tests
{
    public class InitTests : DriverTest
    {
        [Fact]
        public void InitFindsEveryCardPoweredWithItsSlotAndVersion()
        {
            Assert.Equal(0, DPSInit.Init());
            InitializedCardCollection cards = DPSInit.Dps8CardInitializedCardCollection;
            Assert.Equal(2, cards.cardCout);
            // Slot names are "1." plus the slot number; the versions come from register 0x0C and
            // the firmware from 0x00.
            Assert.Equal(new[] { "1.5", "1.6" }, cards.slotNameList);
            Assert.Equal(new[] { true, true }, cards.cardInitialized);
            Assert.Equal(new[] { 2, 2 }, cards.intHardwareVersionList);
            Assert.Equal(0x20200312L, cards.lngFirmwareVersionList[0]);
            // Neither card has a serial number, so both are named in one message.
            Assert.Contains("serial number of card 1.5,1.6 is empty", Log);
        }

        [Fact]
        public void InitOfASlotListChecksEverySlotHoldsACard()
        {
            Assert.Equal(0, DPSInit.Init("1.5"));
            SITEException error = Assert.Throws<SITEException>(() => DPSInit.Init("1.5,1.9"));
            Assert.Contains("slot 1.9 does not exist", error.Message);
        }

        [Fact]
        public void InitReportsTheSlotOfACardThatNeverLoadsItsCalibration()
        {
            // Register 0x724 starts at 1, and clearing it on card 1.6 makes Init wait for the
            // calibration load until it times out.
            SetFpga(1, 0x724, 0);
            SITEException error = Assert.Throws<SITEException>(() => new Dps8InitPI().Init());
            Assert.Contains("card 1.6 load calibration data timeout", error.Message);
        }

        [Fact]
        public void InitGtPhyOnlyDiscoversAndCloseForgetsTheCards()
        {
            // A register set beforehand shows that InitGtPhy finds the cards without rewriting
            // register 0x0B.
            SetAd5560(0, 3, 0x0B, 0x1234);
            new Dps8InitPI().InitGtPhy();
            Assert.Equal(2, DPSInit.Dps8CardInitializedCardCollection.cardCout);
            Assert.Equal(0x1234, Ad5560(0, 3, 0x0B));

            // Close drops the simulated cards, so the next InitGtPhy builds fresh ones and the
            // register reads 0.
            new Dps8InitPI().Close();
            new Dps8InitPI().InitGtPhy();
            Assert.Equal(0, Ad5560(0, 3, 0x0B));
        }
    }

    /// <summary>
    /// Not a DriverTest itself: each case builds a Versioned inside using, so the cards are
    /// initialized with that hardware version and released afterwards.
    /// </summary>
    public class InitTrimCodeTests
    {
        [Theory]
        [InlineData(1, 0x4500)]
        [InlineData(2, 0x6200)]
        public void InitWritesTheTrimCodesOfTheHardwareVersion(int hardwareVersion, int offsetDac)
        {
            using (new Versioned(hardwareVersion))
            {
                for (int channel = 0; channel < 8; channel++)
                {
                    int value;
                    // All eight channels of card 1.6 must hold the trim code, 0x4500 at version 1
                    // and 0x6200 at version 2.
                    RegisterTool.VerifyCode.ReadDPSRegister((int)DPSInit.Dps8CardInitializedCardCollection.handleList[1], channel, 0x0B, out value);
                    Assert.Equal(offsetDac, value);
                }
            }
        }

        private class Versioned : DriverTest
        {
            public Versioned(int hardwareVersion) : base("5,6", hardwareVersion)
            {
            }
        }
    }
}
