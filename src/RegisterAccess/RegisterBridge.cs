/*
 * Wraps GT register and DMA calls so callers pass one card handle and one address or channel at a
 * time. PCIe reads and writes build single-element parallel arrays and nested word lists for GT.
 * DPS writes first pack the channel, sub-register and data into one command word, which is then
 * sent to a fixed card register. DPS reads go through the sub-register helper, and the per-channel
 * read repeats that helper call over a range of sub-registers. The register methods rethrow
 * SITEException and log and swallow any other exception, so callers see no error for those.
 */
using ErrorHandler.Models;
using Ins.GtPhy;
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
			// Preset so that a non-SITE failure, which is logged and swallowed below, leaves the
			// caller with -1 rather than a stale value.
			registerData = -1;
			try
			{
				// GT takes parallel arrays: card handles, addresses and word counts per
				// card; here one card, one address, one word.
				uint[] handles = new uint[]
				{
					(uint)handle
				};
				uint[] addresses = new uint[]
				{
					(uint)registerAddress
				};
				uint[] wordCounts = new uint[]
				{
					1u
				};
				// GT fills data by ref, so the inner list must already hold one slot per requested
				// word; data[0][0] is then the one word for the one card.
				List<uint> words = new List<uint>();
				words.Add(0u);
				List<List<uint>> data = new List<List<uint>>();
				data.Add(words);
				GT.RegisterRead(handles, (uint)handles.Length, addresses, wordCounts, ref data);
				registerData = (int)data[0][0];
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WritePcieRegister(int handle, int registerAddress, int registerData)
		{
			try
			{
				uint[] handles = new uint[]
				{
					(uint)handle
				};
				uint[] addresses = new uint[]
				{
					(uint)registerAddress
				};
				uint[] wordCounts = new uint[]
				{
					1u
				};
				List<uint> words = new List<uint>();
				words.Add((uint)registerData);
				List<List<uint>> data = new List<List<uint>>();
				data.Add(words);
				GT.RegisterWrite(handles, (uint)handles.Length, addresses, wordCounts, data);
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriteDpsRegister(int handle, int channelNo, int subRegisterAddress, int registerData)
		{
			try
			{
				// Only channels above 8 are turned away here: the error is logged, nothing is
				// written, and the method returns normally.
				if (channelNo > 8)
				{
					Diagnostics.ErrorLog.ReportStringPair("Dps8.RegisterToolFunction.WriteDPSRegister", string.Format(Teldetra.Resources.ErrorMessages.OutOfRange(), new object[]
					{
						channelNo,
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
					int command;
					// The sub-register address and data are packed with the channel into one
					// AD5560 command word before it is written.
					RegisterAddressing.RegisterAddressCalculator.ComposeRegisterWord(TargetDefinitions.AccessDirection.Write, subRegisterAddress, registerData, channelNo, out command, Device.Peripherals.BoardDevice.AD5560);
					uint[] handles = new uint[]
					{
						(uint)handle
					};
					// Every DPS sub-register write goes through the single card register at
					// address 0x30.
					uint[] addresses = new uint[]
					{
						0x30u
					};
					uint[] wordCounts = new uint[]
					{
						1u
					};
					List<uint> words = new List<uint>();
					words.Add((uint)command);
					List<List<uint>> data = new List<List<uint>>();
					data.Add(words);
					GT.RegisterWrite(handles, (uint)handles.Length, addresses, wordCounts, data);
				}
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLog.ReportStackTrace(ex);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadDpsRegister(int handle, int channelNo, int subRegisterAddress, out int registerData)
		{
			// Passes the final true argument through to the sub-register helper and adds no range
			// check or error handling of its own.
			SubRegisterAccess.DpsSubRegisterFunction.ReadSubRegister(handle, channelNo, subRegisterAddress, out registerData, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReadDpsRegisterPerChannel(int handle, int channelNo, out List<int> outputDPSRegisterData)
		{
			outputDPSRegisterData = new List<int>();
			// Reads sub-registers 1 through 43 in order, so the list holds 43 values and index k
			// holds sub-register k + 1.
			for (int i = 1; i < 44; i++)
			{
				int registerData;
				RegisterBridge.ReadDpsRegister(handle, channelNo, i, out registerData);
				outputDPSRegisterData.Add(registerData);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadDmaBlock(uint[] handle, uint offset, ulong[] memAddressList, uint[] intSizeList, out List<List<uint>> memoryData, string ruId)
		{
			// The buffer is sized from intSizeList[0] alone, and every word starts as
			// uint.MaxValue before GT fills it by ref. There is no try/catch here, so any
			// exception reaches the caller.
			List<uint> words = Enumerable.Repeat(uint.MaxValue, (int)intSizeList[0]).ToList();
			memoryData = new List<List<uint>>();
			memoryData.Add(words);
			GT.DMARead(handle, offset, memAddressList, intSizeList, ref memoryData);
			// The read block is saved to the file that ruId names; an empty ruId saves nothing.
			if (ruId != "")
			{
				Utilities.BitExtensions.SaveToFile(Utilities.BitExtensions.ToBytes(memoryData[0].ToArray(), true), ruId, false);
			}
		}
	}
}
