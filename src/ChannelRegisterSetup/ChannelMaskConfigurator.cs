using System;
using System.Collections.Generic;
using HardwareAccess;
using RegisterBitAccess;

namespace ChannelRegisterSetup
{
	internal class ChannelMaskConfigurator
	{
		#region AddressECO
		/// <summary>
		/// For each card, marks as enabled the values 0 to 8 that none of the eight relay command
		/// registers holds, then writes them into three bit-field registers.
		/// </summary>
		public static void ConfigureChannelMasks(List<int> handleList)
		{
			try
			{
				List<List<int>> checkedChannelSet = new List<List<int>>();
				for (int m = 0; m < handleList.Count; m++)
				{
					List<int> slotChannelSet = new List<int>();
					for (int n = 0; n < 8; n++)
					{

						// Channel n's relay command register sits at 2304 plus 4 bytes per
						// channel, e.g. channel 3 at 2316.
						RegisterAccessor.ReadRegister(handleList[m], 2304 + 4 * n, out var relayCommandMap);
						slotChannelSet.Add(relayCommandMap);
					}
					checkedChannelSet.Add(new List<int>());
					for (int p = 0; p < 9; p++)
					{
						// A value is added only if no register returned it; duplicates among
						// registers leave more values free.
						if (slotChannelSet.IndexOf(p) == -1)
						{
							checkedChannelSet[m].Add(p);
						}
					}
				}

				// The three writes run in this order on every card: the free values' bits of
				// register 1536 cleared, their bits of 1544 set, then 0 written to each free
				// value's own register from 1592.
				RegisterBitOperations.WriteBitFields(handleList, checkedChannelSet, 1536, 0, true);
				RegisterBitOperations.WriteBitFields(handleList, checkedChannelSet, 1544, 1, true);
				RegisterBitOperations.WriteBitFields(handleList, checkedChannelSet, 1592, 0, false);
            }
            catch (Exception)
            {
                throw;
            }
        }
		#endregion
    }
}
