/*
 * Names the low-side block selections, with values running from 4 to 15 in declaration order.
 */
namespace Analog.BlockControlLow
{
    internal enum BlockSelectLow
    {
        /// <summary>
        /// Each member has the same value as the member in the same position of BlockSelectHigh, so
        /// ForceAmp_ExtForce1A and ForceAmp_ExtForce2A are both 5.
        /// </summary>
        ForceAmp_Disable = 4,
        ForceAmp_ExtForce1A,
        ForceAmp_FINP,
        ForceAmp_Output2p5mA,
        MeasureBlock_VPTATLow,
        MeasureBlock_VTSDLow,
        MeasureBlock_MI,
        MeasureBlock_MV,
        DacBlock_ForceDac,
        DacBlock_CLLDac,
        DacBlock_CPLDAC,
        DacBlock_OSDDac
    }
}
