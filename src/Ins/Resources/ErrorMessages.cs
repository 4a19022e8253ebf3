namespace Ins.Resources
{
    /// <summary>
    /// Composite-format message texts; each comment gives what the placeholders stand for.
    /// </summary>
    internal static class ErrorMessages
    {
        /// <summary>{0} module type, {1} module name.</summary>
        internal static string CardNotExist() { return "No {0} card is initialized. Please check that the {1} cards are inserted and powered."; }
        /// <summary>{0} slots.</summary>
        internal static string CardSerialNumberNotEmpty() { return "The serial number of card {0} is empty; it must not be empty."; }
        /// <summary>{0} slots.</summary>
        internal static string CheckCardInitialized() { return "Card {0} is not powered on or not initialized."; }
        /// <summary>{0} failing channels, {1} checked channels.</summary>
        internal static string ConnectHighSenseFailed() { return "Channel {0} failed to connect high sense. Checked channels: {1}."; }
        /// <summary>{0} value.</summary>
        internal static string EnumFunctionNotSupport() { return "{0} is not supported."; }
        /// <summary>{0} sample counts.</summary>
        internal static string GetResultSampleSizeOutOfRange() { return "Trigger sample count {0} is out of range. The legal range is 1 to 262144."; }
        /// <summary>{0} conflicting channels, {1} checked channels.</summary>
        internal static string HighImpedanceModeConflict() { return "Channel {0} is connected while it is set to high impedance. Checked channels: {1}."; }
        /// <summary>{0} name.</summary>
        internal static string IsNullOrEmpty() { return "{0} is null or empty."; }
        /// <summary>{0} operation, {1} selected card count.</summary>
        internal static string JustSupportOneCart() { return "{0} supports one card at a time, but {1} cards are selected."; }
        /// <summary>{0} channels.</summary>
        internal static string MeasureOutDisableWhenMeter() { return "The measure output of channel {0} is disabled."; }
        /// <summary>{0} channels, {1} mode codes.</summary>
        internal static string MeterModeNotExist() { return "The meter mode of channel {0} does not exist: {1}."; }
        /// <summary>{0} mode, {1} supported modes.</summary>
        internal static string MeterModeNotSupport() { return "Meter mode {0} is not supported. Supported modes: {1}."; }
        /// <summary>{0} name.</summary>
        internal static string NotExist() { return "{0} does not exist."; }
        /// <summary>{0} channel modes.</summary>
        internal static string NotSupportDiffMeterModeOnce() { return "Channels in different meter modes cannot be read at once: {0}."; }
        /// <summary>{0}{1} value and unit, {2} name, {3}{4} low limit, {5}{6} high limit.</summary>
        internal static string OutOfRange() { return "The {2} {0}{1} is out of range. The legal range is {3}{4} to {5}{6}."; }
        /// <summary>{0}{1} voltage and unit, {2} the legal range of each channel.</summary>
        internal static string OutOfVoltageRange() { return "The voltage {0}{1} is out of range: {2}."; }
        /// <summary>{0}{1} low limit, {2}{3} high limit.</summary>
        internal static string Range() { return "{0}{1} to {2}{3}"; }
        /// <summary>{0} size.</summary>
        internal static string SerialNoReserveSpaceNotEven() { return "The serial number space of {0} bytes is not even."; }
        /// <summary>{0} name, {1} text, {2} length, {3} to {4} legal length.</summary>
        internal static string StringLengthOutOfRange() { return "The {0} '{1}' is {2} characters long. The legal length is {3} to {4}."; }
        /// <summary>{0} device, {1} step.</summary>
        internal static string TimeOut() { return "{0} {1} timed out."; }
        /// <summary>{0} size.</summary>
        internal static string WriteStringToEepromSpaceNotEven() { return "The EEPROM string space of {0} bytes is not even."; }
    }
}
