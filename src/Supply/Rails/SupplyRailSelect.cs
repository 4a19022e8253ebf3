/*
 * Holds two rail choices with implicit values 0 and 1, so an unset value reads as N5V_P5V.
 */
namespace Supply.Rails
{
    internal enum SupplyRailSelect
    {
        N5V_P5V,
        N2V_P7V
    }
}
