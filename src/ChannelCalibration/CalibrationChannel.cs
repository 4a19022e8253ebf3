namespace ChannelCalibration
{
    /// <summary>
    /// The current ranges. The I_ members are the AD5560 range codes written to bits 13:11 of
    /// register 2 (5uA to 25mA, then EXTFORCE2 500mA and EXTFORCE1 1200mA); the others are the
    /// ranges of another board, which no DPS8 card is given.
    /// </summary>
    internal enum CalibrationChannel
    {
        I_5uA = 0,
        I_25uA = 1,
        I_250uA = 2,
        I_2500uA = 3,
        I_25mA = 4,
        I_500mA = 5,
        I_1200mA = 6,
        AutoRange,
        _7A,
        _3A,
        _3_35A,
        _350mA,
        _35mA,
        _3500uA
    }
}
