/*
 * Names the high-side block selections, grouped by prefix, with values counting up from 4 to 15.
 */
namespace Analog.BlockControl
{
    internal enum BlockSelectHigh
    {
        /// <summary>
        /// Only this member has an explicit value, so each later member adds one and
        /// DacBlock_DGSDac ends at 15.
        /// </summary>
        ForceAmp_Disable = 4,
        ForceAmp_ExtForce2A,
        ForceAmp_FINM,
        ForceAmp_Output25mA,
        MeasureBlock_VPTATHigh,
        MeasureBlock_VTSDHigh,
        MeasureBlock_VMIDCode,
        MeasureBlock_VMINCode,
        DacBlock_VOSDac,
        DacBlock_CLHDac,
        DacBlock_CPHDAC,
        DacBlock_DGSDac
    }
}
