namespace Teldetra.DpsDiag
{
    /// <summary>
    /// Labels the Kelvin sense readings of DpsDiag.GetKSense, one reading per member.
    /// </summary>
    internal enum KSenseChannel
    {
        KSENSE = 0
    }
}
