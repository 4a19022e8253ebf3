using System.Runtime.CompilerServices;
using TargetDefinitions;
using Device.Peripherals;

namespace RegisterAddressing
{
    //To support composing the zspi and spi command word of the dps board

    class RegisterAddressCalculator
    {
        /// <summary>
        /// Command definition.
        /// </summary>
        /// <param name="mode">Access mode i.e. read or write.</param>
        /// <param name="slaveIndex">Slave index.</param>
        /// <param name="address">Memory address.</param>
        /// <param name="instructionData">Instruction type.</param>
        /// <param name="ocommand">Command.</param>
        /// <param name="zspiType">Device type.</param>
        /// <returns>0 - Success, other - failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int ComposeRegisterWord(AccessDirection mode, int slaveIndex,
            int address, int instructionData, out int ocommand, BoardDevice zspiType = BoardDevice.AD5560)
        {
            // Bit 31 of the command word is 1 for a read and 0 for a write.
            int oeValue = mode == AccessDirection.Read ? 1 : 0;
            int LDACSET1 = 1;
            int ret = 0;
            ocommand = 0;
            // Any device type outside the listed ones leaves ocommand at 0 and still returns 0.
            if ((int)zspiType == (int)BoardDevice.AD5560)
            {
                // For AD5560 the LDAC bit is placed at 23 + instructionData, since + binds tighter
                // than <<; e.g. instructionData 1 puts it at bit 24. slaveIndex is masked to 7
                // bits (16..22) and address to 16 bits, with the read flag in bit 31.
                ocommand = (oeValue << 31) | (LDACSET1 << 23 + instructionData) | ((slaveIndex & 0x7F) << 16) | (address&0xFFFF);
                return ret;
            }
            else if(zspiType == BoardDevice.EEPROM || zspiType == BoardDevice.CalibrationBRAM || zspiType == BoardDevice.MAXSwitch)
            {
                // Sub-register devices take slaveIndex unmasked in bits 16 and up and the low 16
                // address bits; e.g. a write of data 0x1234 to sub address 0x05 gives 0x00051234,
                // and a read sets bit 31 as well.
                ocommand = (oeValue << 31) | (slaveIndex << 16) | (address & 0xFFFF);
            }
            return ret;
        }
    }
}
