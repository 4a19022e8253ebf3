/*
 * Exposes the register tool's entry points: PCIe and DPS register reads and writes, card
 * discovery, a set of setup steps forwarded to CardInitializer, DMA transfers and a file-length
 * query. Most calls forward to RegisterBridge, CardInitializer or DmaHelper inside the same
 * pattern of rethrowing SITEException and logging any other exception. Card discovery runs
 * DiscoverCards first. It then walks the shared CardInitializer.Cards lists by index, reading PCIe
 * register 0 of each card to get its FPGA version and mode.
 */
using ErrorHandler.Models;
using Ins.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using DpsCardInitialization;

namespace RegisterTool
{
	public class VerifyCode
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static void ReadPCIERegister(int handle, int PCIERegisterAddress, out int outPCIERegisterData)
		{
			// The bridge overwrites this with -1 before its own read, so a failure logged inside
			// the bridge reaches the caller as -1, not 0.
			outPCIERegisterData = 0;
			try
			{
				RegisterAccess.RegisterBridge.ReadPcieRegister(handle, PCIERegisterAddress, out outPCIERegisterData);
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
		public static void WritePCIERegister(int handle, int PCIERegisterAddress, int inputPCIERegisterData)
		{
			try
			{
				RegisterAccess.RegisterBridge.WritePcieRegister(handle, PCIERegisterAddress, inputPCIERegisterData);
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
		public static void WriteDPSRegister(int handle, int channelNo, int subRegisterAddress, int inputDPSRegisterData)
		{
			try
			{
				RegisterAccess.RegisterBridge.WriteDpsRegister(handle, channelNo, subRegisterAddress, inputDPSRegisterData);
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
		public static void GetAlarmInformation(int handle, out int[] outAlarmInformation)
		{
			outAlarmInformation = new int[32];
			try
			{
				for (int i = 0; i < 32; i++)
				{
					outAlarmInformation[i] = 0;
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
		public static void ReadDPSRegister(int handle, int channelNo, int subRegisterAddress, out int outputDPSRegisterData)
		{
			outputDPSRegisterData = 0;
			try
			{
				RegisterAccess.RegisterBridge.ReadDpsRegister(handle, channelNo, subRegisterAddress, out outputDPSRegisterData);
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
		public static void ReadDPSRegisterPerChannel(int handle, int channelNo, out List<int> outputDPSRegisterData)
		{
			// The bridge assigns its own list at its start and fills it in place. If a non-SITE
			// exception is then logged here, the caller keeps whatever entries were read before
			// it.
			outputDPSRegisterData = new List<int>();
			try
			{
				RegisterAccess.RegisterBridge.ReadDpsRegisterPerChannel(handle, channelNo, out outputDPSRegisterData);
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
		public static int InitializeGtPhy(uint cardId, ref List<CardInitialInfo> allCardInitialInfoList)
		{
			try
			{
				// A fresh list replaces whatever the caller passed, so earlier entries are dropped
				// rather than appended to.
				allCardInitialInfoList = new List<CardInitialInfo>();
				// DiscoverCards must run first, because it fills the shared Cards lists that the
				// loop indexes by i up to cardCout.
				DpsCardInitialization.CardInitializer.DiscoverCards(cardId);
				for (int i = 0; i < DpsCardInitialization.CardInitializer.Cards.cardCout; i++)
				{
					CardInitialInfo cardInitialInfo = new CardInitialInfo();
					int fpgaVersion;
					VerifyCode.ReadPCIERegister((int)DpsCardInitialization.CardInitializer.Cards.handleList[i], 0, out fpgaVersion);
					cardInitialInfo.FpgaVersion = fpgaVersion;
					string mode;
					// A raw value of 0xAA55AA55 read from register 0 marks the card OFFLINE. Any
					// other value, including the -1 left by a failed read, marks it ONLINE.
					if (fpgaVersion == unchecked((int)0xAA55AA55))
					{
						mode = "OFFLINE";
					}
					else
					{
						mode = "ONLINE";
					}
					cardInitialInfo.Mode = mode;
					cardInitialInfo.SlotName = DpsCardInitialization.CardInitializer.Cards.slotNameList[i];
					cardInitialInfo.Handle = (int)DpsCardInitialization.CardInitializer.Cards.handleList[i];
					cardInitialInfo.BusId = DpsCardInitialization.CardInitializer.Cards.busIDList[i];
					cardInitialInfo.SerialNo = DpsCardInitialization.CardInitializer.Cards.serialNoList[i];
					allCardInitialInfoList.Add(cardInitialInfo);
				}
				// Returns 0 once every card is listed. The -1 below is reached only after a
				// non-SITE exception was logged, and the list then holds only the cards added
				// before it.
				return 0;
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLog.ReportStackTrace(ex);
			}
			return -1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeGtPhy(uint cardId, ref int cardCount, ref List<int> listFpgaVersion, ref List<string> listInsOnlinMode, ref List<string> listSlotId, ref List<uint> listHandle, ref List<string> listPePowerStatus)
		{
			try
			{
				// These lists are cleared rather than replaced, so the caller's own instances get
				// filled and must not be null.
				listFpgaVersion.Clear();
				// Only this list may be null; it is then left out.
				if (listInsOnlinMode != null)
				{
					listInsOnlinMode.Clear();
				}
				listSlotId.Clear();
				listHandle.Clear();
				listPePowerStatus.Clear();
				DpsCardInitialization.CardInitializer.DiscoverCards(cardId);
				cardCount = DpsCardInitialization.CardInitializer.Cards.cardCout;
				int fpgaVersion = 0;
				// After the loop, every non-null list holds one entry per card, with index i in
				// each list describing the same card.
				for (int i = 0; i < DpsCardInitialization.CardInitializer.Cards.cardCout; i++)
				{
					VerifyCode.ReadPCIERegister((int)DpsCardInitialization.CardInitializer.Cards.handleList[i], 0, out fpgaVersion);
					listFpgaVersion.Add(fpgaVersion);
					string item;
					if (fpgaVersion == unchecked((int)0xAA55AA55))
					{
						item = "OFFLINE";
					}
					else
					{
						item = "ONLINE";
					}
					listInsOnlinMode?.Add(item);
					listSlotId.Add(DpsCardInitialization.CardInitializer.Cards.slotNameList[i]);
					listHandle.Add(DpsCardInitialization.CardInitializer.Cards.handleList[i]);
					bool isPowerOn;
					// The power query runs per card after its FPGA read; true is stored as ON and
					// false as OFF.
					DpsCardInitialization.CardInitializer.IsPowerEnabled((int)DpsCardInitialization.CardInitializer.Cards.handleList[i], out isPowerOn);
					listPePowerStatus.Add(isPowerOn ? "ON" : "OFF");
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
		public static void DPSPowerOn()
		{
			DpsCardInitialization.CardInitializer.ApplyInitialSettings();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DPSPowerOff()
		{
			DpsCardInitialization.CardInitializer.ApplyDelayedSettings();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClearSubRegisterReadFIFO()
		{
			DpsCardInitialization.CardInitializer.SetupCardOutputs();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitialChipRegister()
		{
			DpsCardInitialization.CardInitializer.ConfigureChannels();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitPCIERegister()
		{
			DpsCardInitialization.CardInitializer.WaitForCalibration();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static long GetFileLength(string file)
		{
			try
			{
				// Opens the file read-only just to take its stream length; a missing or unreadable
				// file is logged and yields 0.
				BinaryReader binaryReader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
				long length = binaryReader.BaseStream.Length;
				binaryReader.Close();
				return length;
			}
			catch (SITEException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Diagnostics.ErrorLog.ReportStackTrace(ex);
			}
			return 0L;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void DMAWrite(int handle, ulong offset, List<uint> memoryData)
		{
			try
			{
				// DmaWrite receives the handle as uint, while DMARead below passes it on as int;
				// the empty string fills DmaHelper's last parameter.
				DmaTransfer.DmaHelper.DmaWrite((uint)handle, offset, memoryData, "");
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
		public static void DMARead(int handle, ulong offset, ref List<uint> memoryData, int intSize)
		{
			try
			{
				// memoryData is passed by ref, so the caller ends up with whichever list DmaHelper
				// leaves in it.
				DmaTransfer.DmaHelper.DmaRead(handle, offset, ref memoryData, intSize, "");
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
	}
}
