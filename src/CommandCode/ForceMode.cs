namespace CommandCode
{
    /// <summary>
    /// The SetMode command's modes. A force mode writes 0x08 | value to the AD5560 mode field, so
    /// its low three bits select the meter (MeasureChannel): FVMI reads current, FVMV voltage, and
    /// the diagnostic modes KSENSE 3, TSENSE 4, DUTGNDSENSE 5, DIAGA 6 and DIAGB 7. HighImpedance
    /// is the clamp-discharge setting, and UserR restores a saved mode, as ModeSave does.
    /// </summary>
    internal enum ForceMode
    {
        ForceV_MeasureI = 1,
        ForceV_MeasureV = 2,
        ForceV = 3,
        ForceI = 4,
        ForceI_MeasureI = 5,
        ForceI_MeasureV = 6,
        ForceI_MeasureV_CompareI = 7,
        ClampDischargeOn = 8,
        ModeSave = 9,

        FVMI = ForceV_MeasureI,
        FVMV = ForceV_MeasureV,
        UnitIDP = ForceV,
        TSEN = ForceI,
        IClamp = ForceI_MeasureI,
        TestMode = ForceI_MeasureV,
        IVOS = ForceI_MeasureV_CompareI,
        HighImpedance = ClampDischargeOn,
        UserR = ModeSave
    }
}
