namespace GateControl
{
    /// <summary>
    /// The output gate: On writes 1 and Off writes 0 to bit 11 of AD5560 register 1, which
    /// GetGate reads back.
    /// </summary>
    internal enum GateState
    {
        OutputGateOff = 0,
        OutputGateOn = 1,
        OFF = OutputGateOff,
        ON = OutputGateOn
    }
}
