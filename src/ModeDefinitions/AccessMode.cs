namespace ModeDefinitions
{
    /// <summary>
    /// How RegisterBitCodec.ReadRegisterBits reads a register for the selected channels. The
    /// dispatcher's names are the same modes: fpgaBoardDirect one bit per channel of one register,
    /// fpgaBoard1LSB one register per channel, fpgaBoard1MSB a 16-bit field per channel (two
    /// channels a register), byteResultBackfromfpgaboard the whole register for each channel.
    /// </summary>
    internal enum AccessMode
    {
        Parallel = 0,
        PerChannel = 1,
        PerChannelPair = 2,

        fpgaBoardDirect = Parallel,
        fpgaBoard1LSB = PerChannel,
        fpgaBoard1MSB = PerChannelPair,
        byteResultBackfromfpgaboard = 3
    }
}
