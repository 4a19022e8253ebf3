/*
 * Numbers the measurement channels explicitly from 0 to 7, so an unset value reads as HIGHZ.
 */
namespace Pin.Measurement
{
    internal enum MeasureChannel
    {
        HIGHZ = 0,
        Current = 1,
        Voltage = 2,
        KSENSE = 3,
        TSENSE = 4,
        DUTGNDSENSE = 5,
        DIAGA = 6,
        DIAGB = 7
    }
}
