namespace Dut.Routing
{
    /// <summary>
    /// Holds a single ground selection, set to zero, so DUTGND is also the enum's default value.
    /// </summary>
    internal enum DutGroundSelect
    {
        DUTGND = 0
    }
}
