namespace Device.Lookup
{
    internal class LookupTable
    {
        /// <summary>
        /// Trigger sources; the value is written to the channel's trigger register at 0x900.
        /// </summary>
        internal enum TriggerMode
        {
            SMUMaster = 0
        }
    }
}
