/*
 * Gives each test class a clean driver. The constructor sets the simulated slots and hardware
 * version, drops the previous cards so they are rebuilt, resets the gang tables and runs Init with
 * standard error captured. Dispose restores the error stream and drops the cards again. The
 * helpers reach card 0 (slot 1.5) and card 1 (slot 1.6) through VerifyCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ins.GtPhy;
using RegisterTool;
using Teldetra.Dps;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dps8.Tests
{
    /// <summary>
    /// Starts every test on freshly initialized simulated cards in slots 5 and 6 and collects
    /// what the driver logs.
    /// </summary>
    public abstract class DriverTest : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the console's error stream back.
        /// </summary>
        private readonly TextWriter error = Console.Error;
        private readonly StringWriter log = new StringWriter();

        protected DriverTest() : this("5,6", 2)
        {
        }

        protected DriverTest(string slots, int hardwareVersion)
        {
            // These settings must be in place before GT.Close, because the next Initial inside
            // Init builds the cards from them.
            Environment.SetEnvironmentVariable("DPS8_SIM_SLOTS", slots);
            Environment.SetEnvironmentVariable("DPS8_SIM_HWVER", hardwareVersion.ToString());
            // Cleared so Init uses its default calibration folder unless a test sets one.
            Environment.SetEnvironmentVariable("DPS8_CALDATA_DIR", null);
            GT.Close();
            // The gang tables outlive Init, as in a tester process that never restarts.
            DpsCardInitialization.CardInitializer.ChannelProperties = new Ins.Models.MergerChannelProperties();
            Console.SetError(log);
            Assert.Equal(0, DPSInit.Init());
            // Emptied after Init so Log holds only what the test itself causes.
            log.GetStringBuilder().Clear();
        }

        public void Dispose()
        {
            Console.SetError(error);
            GT.Close();
        }

        /// <summary>Volts per force DAC code at hardware version 2.</summary>
        protected const double Lsb = 5.125 * 5 / 65536;

        protected string Log => log.ToString();

        /// <summary>
        /// Card 0 is slot 1.5 and card 1 is slot 1.6, in the order Init found them.
        /// </summary>
        protected static int Handle(int card) => (int)DPSInit.Dps8CardInitializedCardCollection.handleList[card];

        protected static int Fpga(int card, int address)
        {
            int value;
            VerifyCode.ReadPCIERegister(Handle(card), address, out value);
            return value;
        }

        protected static void SetFpga(int card, int address, int value) => VerifyCode.WritePCIERegister(Handle(card), address, value);

        protected static int Ad5560(int card, int channel, int register)
        {
            int value;
            VerifyCode.ReadDPSRegister(Handle(card), channel, register, out value);
            return value;
        }

        protected static void SetAd5560(int card, int channel, int register, int value) => VerifyCode.WriteDPSRegister(Handle(card), channel, register, value);

        /// <summary>
        /// Builds a dictionary to compare with driver output; a repeated key throws from
        /// Dictionary.Add.
        /// </summary>
        protected static Dictionary<string, T> Keys<T>(params (string key, T value)[] entries)
        {
            Dictionary<string, T> result = new Dictionary<string, T>();
            foreach (var entry in entries) result.Add(entry.key, entry.value);
            return result;
        }
    }
}
