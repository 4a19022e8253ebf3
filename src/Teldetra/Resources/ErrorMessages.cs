namespace Teldetra.Resources
{
    /// <summary>
    /// Composite-format message texts; each comment gives what the placeholders stand for.
    /// </summary>
    internal static class ErrorMessages
    {
        internal static string CurrentClampHighLessThanLow() { return "The current clamp high value is less than the low value."; }
        /// <summary>{0} range code, {1} channel, {2} legal (code,range) pairs.</summary>
        internal static string CurrentRangeNotExist() { return "Current range code {0} of channel {1} does not exist. Legal (code,range) pairs: {2}."; }
        /// <summary>{0} file.</summary>
        internal static string FileNotExist() { return "File {0} does not exist."; }
        /// <summary>{0}{1} value and unit, {2} name, {3}{4} low limit, {5}{6} high limit.</summary>
        internal static string GetResultSampleSizeOutOfRange() { return "The {2} {0}{1} is out of range. The legal range is {3}{4} to {5}{6}."; }
        /// <summary>{0} name.</summary>
        internal static string IsNullOrEmpty() { return "{0} is null or empty."; }
        /// <summary>{0} serial numbers.</summary>
        internal static string JustSupportOneSerialNo() { return "Only one serial number is supported, but '{0}' was given."; }
        /// <summary>{0} mode code.</summary>
        internal static string ModeNotExist() { return "Mode code {0} does not exist. Supported: 0 - FVMI, 1 - FVMV, 2 - high impedance."; }
        /// <summary>{0} name.</summary>
        internal static string NotExist() { return "{0} does not exist."; }
        /// <summary>{0}{1} clamp and unit, {2} clamp name, {3} legal range, {4} current range.</summary>
        internal static string OutOfCurrentClampRange() { return "{2} {0}{1} is out of range; within the {4} current range it must lie between {3}."; }
        /// <summary>{0}{1} value and unit, {2} name, {3}{4} low limit, {5}{6} high limit.</summary>
        internal static string OutOfRange() { return "The {2} {0}{1} is out of range. The legal range is {3}{4} to {5}{6}."; }
        /// <summary>{0}{1} and {2}{3} the two limits.</summary>
        internal static string Range() { return "{0}{1} and {2}{3}"; }
        /// <summary>{0} range text.</summary>
        internal static string UnSupportedCurrentUnit() { return "The current unit of {0} is not supported."; }
    }
}
