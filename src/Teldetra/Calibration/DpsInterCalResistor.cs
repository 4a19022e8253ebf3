using System;
using System.Collections;
using Ins.ChannelParse;
using Ins.ChannelParse.ParameterCheck;
using Teldetra.Constants;
using Teldetra.Calibration;
using Ins.Models;
using Teldetra.Dps;
using System.Runtime.CompilerServices;
using BoardControl;
using Smu.Commands;
using Diagnostics;

namespace Teldetra.Calibration
{
    /// <summary>
    /// This is a class that include methods to control the InterCalResistor object in a DpsCalibration object instance.
    /// </summary>
    public class DpsInterCalResistor
    {
        /// <summary>
        /// Constructor for empty parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DpsInterCalResistor()
        { }

        /// <summary>
        /// Control the 100KΩ resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resistor100K()
        {
            SetResistor(CalResistor._100K);
        }

        /// <summary>
        /// Control the 10KΩ resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resistor10K()
        {
            SetResistor(CalResistor._10K);
        }

        /// <summary>
        /// Control the 1KΩ resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resistor1K()
        {
            SetResistor(CalResistor._1K);
        }

        /// <summary>
        /// Control the 100Ω resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resistor100()
        {
            SetResistor(CalResistor._100);
        }

        /// <summary>
        /// Control the 2Ω resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resistor2()
        {
            SetResistor(CalResistor._2);
        }

        /// <summary>
        /// Turn off the calibration resistor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Off()
        {
            // Passes CalResistor.Off through the same command that selects a resistor value.
            SetResistor(CalResistor.Off);
        }

        /// <summary>
        /// Set the resistor connected to the DUT.
        /// </summary>
        /// <param name="resistor">Constants.CalResistor.100K_Resistor/Off</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetResistor(CalResistor resistor)
        {
            try
            {
                ArrayList respList = new ArrayList();
                ArrayList parameter = new ArrayList();
                parameter.Add(resistor);
                // Uses the channel list from the last DpsCalibration.Channels call. If Channels
                // was never called, the list is whatever the default property set holds.
                FunctionDispatcher.DispatchFunction(DpsCalibration.objChannelListProperty.HandleList, DpsCalibration.objChannelListProperty.ChannelNoList, DpsCalibration.objChannelListProperty.CardCount, SmuCommand.DPSCalibrationCalResistor, parameter, ref respList, true);
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
