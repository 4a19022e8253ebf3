/*
 * Runs one fixed sequence on a single channel-list string: Init on the Dps8InitPI object opens the
 * session, every Dps8PI call in between uses the same list, and Close ends it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teldetra;

namespace Example
{
    /// <summary>
    /// Does the tester's part: loads the driver, drives the channels of the list given as the
    /// argument (default "1:4") and prints what comes back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Only the first argument is read and any others are ignored. With no arguments the
            // list is "1:4".
            string channels = args.Length > 0 ? args[0] : "1:4";
            Dps8InitPI init = new Dps8InitPI();
            Dps8PI dps = new Dps8PI();

            init.Init();
            Console.WriteLine("Init done; channels {0}", channels);
            dps.SetMode(channels, 0);
            dps.SetVoltage(channels, 3.3);
            dps.SetCurrentClamp(channels, 4e-6, -4e-6);
            dps.Connect(channels);
            Dictionary<string, double> result;
            dps.GetResult(channels, out result);
            Print("GetResult", result);
            Dictionary<string, double> voltage;
            dps.GetVoltage(channels, out voltage);
            Print("GetVoltage", voltage);
            dps.Disconnect(channels);
            init.Close();
            Console.WriteLine("Closed");
            return 0;
        }

        private static void Print(string name, Dictionary<string, double> values)
        {
            // G6 keeps at most six significant digits, so 0.000123456789 prints as 0.000123457.
            // Pairs appear in the dictionary's enumeration order, and a null dictionary makes
            // Select throw.
            Console.WriteLine("{0}: {1}", name, string.Join(", ", values.Select(pair => pair.Key + " = " + pair.Value.ToString("G6"))));
        }
    }
}
