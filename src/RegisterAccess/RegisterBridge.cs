using ErrorHandler.Models;
using Ins.GtPhy;
using GtPhyDriver = Ins.GtPhy.GT;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RegisterAccess
{
	internal class RegisterBridge
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadPcieRegister(int handle, int registerAddress, out int registerData)
		{
			// Stays -1 when a non-SITE exception is logged and swallowed, so callers cannot tell a
			// failed read from a register that really reads all ones.
			registerData = -1;
			try
			{
				// GtPhyDriver takes parallel arrays: card handles, addresses and word counts per
				// card; here one card, one address, one word.
				uint[] array = new uint[]
				{
					(uint)handle
				};
				uint[] array2 = new uint[]
				{
					(uint)registerAddress
				};
				uint[] array3 = new uint[]
				{
					1u
				};
				// The result list must already hold one slot per word, because the driver fills
				// the nested list passed by ref.
				List<uint> list = new List<uint>();
				list.Add(0u);
				List<List<uint>> list2 = new List<List<uint>>();
				list2.Add(list);
				GtPhyDriver.RegisterRead(array, (uint)array.Count<uint>(), array2, array3, ref list2);
				// The unsigned word is cast back to int, so values with the top bit set come out
				// negative.
				int num = (int)list2[0][0];
				registerData = num;
			}
			catch (SITEException)
			{
				// SITE exceptions pass through to the caller; any other exception is only logged.
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics2.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WritePcieRegister(int handle, int registerAddress, int registerData)
		{
			try
			{
				uint[] array = new uint[]
				{
					(uint)handle
				};
				uint[] array2 = new uint[]
				{
					(uint)registerAddress
				};
				uint[] array3 = new uint[]
				{
					1u
				};
				List<uint> list = new List<uint>();
				list.Add((uint)registerData);
				List<List<uint>> list2 = new List<List<uint>>();
				list2.Add(list);
				GtPhyDriver.RegisterWrite(array, (uint)array.Count<uint>(), array2, array3, list2);
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics2.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriteDpsRegister(int part1, int part2, int part3, int part4)
		{
			try
			{
				// Only values above 8 are rejected, so negative channel numbers still go through
				// to the register write.
				if (part2 > 8)
				{
					Diagnostics2.ErrorLog.ReportStringPair("Dps8.RegisterToolFunction.WriteDPSRegister", string.Format(Teldetra.Resources.ErrorMessages.OutOfRange(), new object[]
					{
						part2,
						"",
						"channel no",
						0,
						"",
						31,
						""
					}));
				}
				else
				{
					int num;
					// part3 and part4 are packed with the channel into one AD5560 command word
					// before it is written.
					RegisterAddressing.RegisterAddressCalculator.ComposeRegisterWord(TargetDefinitions.AccessDirection.Write, part3, part4, part2, out num, Device.Peripherals.BoardDevice.AD5560);
					uint[] array = new uint[]
					{
						(uint)part1
					};
					// Every DPS sub-register write goes through the single card register at
					// address 48.
					uint[] array2 = new uint[]
					{
						48u
					};
					uint[] array3 = new uint[]
					{
						1u
					};
					List<uint> list = new List<uint>();
					list.Add((uint)num);
					List<List<uint>> in_list2 = new List<List<uint>>();
					in_list2.Add(list);
					GtPhyDriver.RegisterWrite(array, (uint)array.Count<uint>(), array2, array3, in_list2);
				}
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics2.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadDpsRegister(int handle, int channelNo, int subRegisterAddress, out int registerData)
		{
			// Unlike the other methods here, this one has no try/catch, so every exception from
			// the sub-register read reaches the caller.
			int num = 0;
			SubRegisterAccess.DpsSubRegisterFunction.ReadSubRegister(handle, channelNo, subRegisterAddress, out num, true);
			registerData = num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReadDpsRegisterPerChannel(int handle, int channelNo, out List<int> outputDPSRegisterData)
		{
			outputDPSRegisterData = new List<int>();
			// Reads sub-registers 1 to 43 in order, so index 0 of the result holds sub-register 1.
			for (int i = 1; i < 44; i++)
			{
				int num = 0;
				RegisterBridge.ReadDpsRegister(handle, channelNo, i, out num);
				outputDPSRegisterData.Add(num);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadDmaBlock(uint[] handle, uint offset, ulong[] memAddressList, uint[] intSizeList, out List<List<uint>> memoryData, string ruId)
		{
			// The buffer is pre-filled with uint.MaxValue, so words the driver does not fill stay
			// all ones; sized from the first entry of intSizeList only.
			List<uint> list = Enumerable.ToList<uint>(Enumerable.Repeat<uint>(uint.MaxValue, (int)intSizeList[0]));
			memoryData = new List<List<uint>>();
			memoryData.Add(list);
			GtPhyDriver.DMARead(handle, offset, memAddressList, intSizeList, ref memoryData);
			// The read block is saved to the file that ruId names; an empty ruId saves nothing.
			if (ruId != "")
			{
				Utilities.BitExtensions.SaveToFile(Utilities.BitExtensions.ToBytes(memoryData[0].ToArray<uint>(), true), ruId, false);
			}
		}
	}
}
