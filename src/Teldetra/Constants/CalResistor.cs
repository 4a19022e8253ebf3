/*
 * Lists calibration resistor choices with implicit values 0 to 5, with Off last at 5.
 */
namespace Teldetra.Constants
{
    public enum CalResistor
    {
        _100K,
        _10K,
        _1K,
        _100,
        _2,
        Off
    }
}
