/*
 * Lists board devices; with no explicit values, they take 0 through 4 in declaration order.
 */
namespace Device.Peripherals
{
    internal enum BoardDevice
    {
        AD5560,
        ADCCNV,
        EEPROM,
        CalibrationBRAM,
        MAXSwitch
    }
}
