/*
 * Numbers the test selections in two groups: sixteen ForceAmp members at 16 to 31 and eight
 * CoolBlock members at 8 to 15.
 */
namespace Transistor.Testing
{
    internal enum TransistorTestSelect
    {
        /// <summary>
        /// The explicit 16 starts the ForceAmp run, so PNP members take 16 to 23 and NPN members
        /// take 24 to 31.
        /// </summary>
        ForceAmp_PNP_1A_1 = 16,
        ForceAmp_PNP_1A_2,
        ForceAmp_PNP_2A,
        ForceAmp_PNP_1B_1,
        ForceAmp_PNP_1B_2,
        ForceAmp_PNP_2B,
        ForceAmp_PNP_1C_1,
        ForceAmp_PNP_1C_2,
        ForceAmp_NPN_1A_1,
        ForceAmp_NPN_1A_2,
        ForceAmp_NPN_2A,
        ForceAmp_NPN_1B_1,
        ForceAmp_NPN_1B_2,
        ForceAmp_NPN_2B,
        ForceAmp_NPN_1C_1,
        ForceAmp_NPN_1C_2,
        /// <summary>
        /// Resetting to 8 puts the CoolBlock run at 8 to 15, below the ForceAmp values, so no two
        /// members share a value.
        /// </summary>
        CoolBlock_CoolEndAndHotSide = 8,
        CoolBlock_p25mA,
        CoolBlock_HottestAndCoolPart,
        CoolBlock_CoolestEndOfForceAmplifier,
        CoolBlock_CoolestEndOfDACs,
        CoolBlock_BesideTSENSEAvailableOnMEASOUT,
        CoolBlock_HottestPartOfDACs,
        CoolBlock_CoolSideOfDigitalBlock
    }
}
