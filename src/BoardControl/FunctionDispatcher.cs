/*
 * Runs one SMU command against a set of cards. It first checks that the card handle list and the
 * per-card channel lists agree in size and records them in ChannelMeterState; a single switch then
 * picks the register sequence for the command. Each case reads its inputs by position from
 * dataIntoCardControlFunction and places any answer in resultBackFromCard, usually after clearing
 * it. DpsChannelRegister (AD5560 bit ranges), RegisterBitCodec, RegisterBitOperations and
 * SubRegisterController do the hardware access, and MeterDataLoader and SampleConverter turn raw
 * readbacks into per-channel dictionaries. Some commands work in pairs, such as SetMode then
 * ModeSave, and ChannelMeterState is reset in a finally block unless the caller asks to keep it.
 */
using Analog.BlockControlLow;
using CardValidation;
using ChannelConversion;
using ChannelMeter;
using ChannelRegisterSetup;
using ChannelCalibration;
using CommandCode;
using Device.Lookup;
using Device.Peripherals;
using Diagnostics;
using DmaAccess;
using DpsCardInitialization;
using DpsChannelRegisters;
using ErrorHandler.Models;
using GateControl;
using Ins.Resources;
using Instrument.Calibration;
using MeterAcquisition;
using ModeDefinitions;
using Pin.Measurement;
using ProbeDiagnostics;
using RegisterBitAccess;
using Smu.Commands;
using SubRegisterAccess;
using Supply.Rails;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transistor.Testing;

namespace BoardControl
{
  /// <summary>
  /// Holds the single static entry point that turns an SmuCommand plus its positional arguments
  /// into register reads and writes on the selected cards.
  /// </summary>
  internal class FunctionDispatcher
  {
    /// <summary>
    /// NoInlining keeps this method as its own stack frame. Parameters: operateCardHandleIndex
    /// holds one handle per card, and channelBoardInOneCard holds one channel list per operated
    /// card, so its count must equal operateCardCount. dataIntoCardControlFunction carries each
    /// command's arguments by position, and resultBackFromCard receives its answers. Pass
    /// setAllResourceIdle = false to keep the ChannelMeterState built here for a later call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void DispatchFunction(List<int> operateCardHandleIndex, List<List<int>> channelBoardInOneCard, int operateCardCount, SmuCommand function, ArrayList dataIntoCardControlFunction, ref ArrayList resultBackFromCard, bool setAllResourceIdle = true)
    {
      try
      {
        // The handle list may be longer than operateCardCount but not shorter, while the channel
        // list count must match exactly. For example, 4 handles with count 3 and 3 channel lists
        // passes; 2 handles fails. Both exceptions land in the generic catch below, so they are
        // logged rather than passed to the caller, and resultBackFromCard stays as it was.
        if (operateCardHandleIndex.Count() < operateCardCount)
        {
          throw new Exception("Operate card count more than total handle list count in FunctionPackagedAndTransfer");
        }
        else if (operateCardCount != channelBoardInOneCard.Count)
        {
          throw new Exception("Operate card count is not equal channel list board count in FunctionPackagedAndTransfer");
        }

        // ToList gives ChannelMeterState its own copy of the handle list. GetHandles,
        // GetCurrentIndex and GetCurrentMode, used by later cases, read the state set up here, so
        // this call must come before the switch.
        ChannelMeterState.Initialize(operateCardHandleIndex.ToList(), channelBoardInOneCard);

        string hSmuLockedBySmuSlotName ;
        // A failed card check only writes the command name and the reported slot text to the error
        // log. The command is still dispatched to every card.
        if (!(CardChecker.CheckAllCardsPassed(operateCardHandleIndex, out hSmuLockedBySmuSlotName)))
	    {
	        ErrorLog.ReportStringPair(function.ToString(), hSmuLockedBySmuSlotName);
	    }

        // Each case fixes its own layout for dataIntoCardControlFunction and resultBackFromCard.
        // Callers must box arguments of exactly the cast types used below; a wrong type or a
        // missing element throws inside the try and is only logged.
        switch (function)
        {
          // Calibration
          case SmuCommand.CalConnect:
            // CalConnect and CalDisconnect set the same AD5560 field (register 3, bits 15..15) to
            // 1 and 0. GrdToDGSOn and GrdToDGSOff write that field too, so these commands change
            // each other's state.
            DpsChannelRegister.WriteBitRangeParallel(3, 15, 15, 1, true, 0, BoardDevice.AD5560, true);
            break;
          case SmuCommand.CalDisconnect:
            DpsChannelRegister.WriteBitRangeParallel(3, 15, 15, 0, true, 0, BoardDevice.AD5560, true);
            break;
          case SmuCommand.Connect:
            {
              // Connect takes one bool in element 0. When it is false, register 1 bit 11 (the
              // field SetGate and GetGate use) is saved per channel, forced to 1 while the
              // switches change, and then restored. When it is true, that field is left alone.
              List<List<int>> connectStatusReadBack = new List<List<int>>();
              // The readback keeps each channel's own value, so the restore below puts back mixed
              // per-channel states rather than one common value.
              if ((bool)dataIntoCardControlFunction[0] == false)
              {
                DpsChannelRegister.ReadBitRangeValues(1, 11, 11, out connectStatusReadBack, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(1, 11, 11, 1, true, 0, BoardDevice.AD5560, true);
              }
              // Board switch registers are set in a fixed order: 1332 and 1284 to 1, a 2-unit
              // wait, then 1280 to 1 and 1324 to 0. Disconnect undoes 1284, 1280 and 1324, and
              // GetConnected reads back 1280 and 1284.
              RegisterBitCodec.WriteRegisterBits(1332, 1, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1284, 1, true, false, 0, null);
              Teldetra.Dps.Dps.Wait(2);
              RegisterBitCodec.WriteRegisterBits(1280, 1, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1324, 0, true, false, 0, null);

              //connect force sense
              DpsChannelRegister.WriteBitRangeParallel(3, 8, 8, 0, true, 0, BoardDevice.AD5560, true);
              if ((bool)dataIntoCardControlFunction[0] == false)
              {
                // WriteBitRangeValues writes the list saved above back channel by channel. It runs
                // only on the same false path that made the list; otherwise the list would be
                // empty.
                DpsChannelRegister.WriteBitRangeValues(1, 11, 11, connectStatusReadBack, true, 0, BoardDevice.AD5560, true);
              }
              // Both sense checks run with the value 20 after switching is complete, so they see
              // the final connection state.
              SenseChecks.CheckDgsSenseKelvinRange("Connect", out bool kelvinSenseFail, out Dictionary<string, int> kelvinSenseResult, 20);
              SenseChecks.CheckOpenSenseDetailed("Connect", out bool openSenseFail, out Dictionary<string, int> openSenseResult, 20, true);
              // The result code is a bit mask: 1 for open sense, 2 for the Kelvin range check.
              // Both failing gives 0 + 1 + 2 = 3; only Kelvin failing gives 2.
              int connectStatus = 0;
              if (openSenseFail)
              {
                connectStatus += 1;
              }
              if (kelvinSenseFail)
              {
                connectStatus += 2;
              }

              // After Connect, resultBackFromCard holds exactly one int, the status mask.
              resultBackFromCard.Clear();
              resultBackFromCard.Add(connectStatus);
              break;
            }

          case SmuCommand.ConnectHighSense:
            {
              // High-sense connect raises 1324 first and lowers it last, so 1324 stays 1 for the
              // whole sequence. Register 1284 is pulsed 1 then 0 around the 1280 write, which ends
              // at 1, with waits of 0.5, 1.5 and 0.5 between steps.
              RegisterBitCodec.WriteRegisterBits(1324, 1, true, false, 0, null);
              DpsChannelRegister.WriteBitRangeParallel(3, 8, 8, 1, true, 0, BoardDevice.AD5560, true);
              Teldetra.Dps.Dps.Wait(0.5);
              RegisterBitCodec.WriteRegisterBits(1284, 1, true, false, 0, null);
              Teldetra.Dps.Dps.Wait(1.5);
              RegisterBitCodec.WriteRegisterBits(1280, 1, true, false, 0, null);
              Teldetra.Dps.Dps.Wait(0.5);
              RegisterBitCodec.WriteRegisterBits(1284, 0, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1324, 0, true, false, 0, null);

              // Same check values and same 1/2 status coding as Connect, so callers can read both
              // results the same way.
              SenseChecks.CheckDgsSenseKelvinRange("ConnectHighSense", out bool kelvinSenseFail, out Dictionary<string, int> kelvinSenseResult, 20);
              SenseChecks.CheckOpenSenseDetailed("ConnectHighSense", out bool openSenseFail, out Dictionary<string, int> openSenseResult, 20, true);
              int connectFHStatus = 0;
              if (openSenseFail)
              {
                connectFHStatus += 1;
              }
              if (kelvinSenseFail)
              {
                connectFHStatus += 2;
              }

              resultBackFromCard.Clear();
              resultBackFromCard.Add(connectFHStatus);
              break;
            }

          case SmuCommand.Disconnect:
            // Disconnect reverses Connect's sense field (register 3 bit 8 back to 1, as
            // ConnectHighSense also does) and then clears 1284 and 1280. 1324 is set to 1 first
            // and left there.
            RegisterBitCodec.WriteRegisterBits(1324, 1, true, false, 0, null);
            DpsChannelRegister.WriteBitRangeParallel(3, 8, 8, 1, true, 0, BoardDevice.AD5560, true);
            Teldetra.Dps.Dps.Wait(1);
            RegisterBitCodec.WriteRegisterBits(1284, 0, true, false, 0, null);
            RegisterBitCodec.WriteRegisterBits(1280, 0, true, false, 0, null);
            Teldetra.Dps.Dps.Wait(1);
            break;

          case SmuCommand.SetCurrentRange:
            // The gain-bit value comes from a table picked by ChannelMeterState.GetCurrentIndex,
            // then the "N2VP9V" entry, then the requested CalibrationChannel. A range missing from
            // that table throws and is only logged. The same register 1 bits 13..12 are read back
            // as gain bits by MeterGetResult, SetCurrentClamp and GetCurrentClamp.
            DpsChannelRegister.WriteBitRangeParallel(1, 13, 12,
              CalibrationTables.GainBitsByVersion[ChannelMeterState.GetCurrentIndex()]["N2VP9V"][(CalibrationChannel)dataIntoCardControlFunction[0]],
              true, 0, BoardDevice.AD5560, true);
            // Set the current desired range
            DpsChannelRegister.WriteBitRangeParallel(2, 13, 11, (int)dataIntoCardControlFunction[0], true, 0, BoardDevice.AD5560, true);
            // Register 4 gets a whole-word value that depends on the range, with AutoRange sharing
            // _7A's value. Any range not listed here leaves register 4 as it was.
            switch ((CalibrationChannel)dataIntoCardControlFunction[0])
            {
              case CalibrationChannel.AutoRange:
              case CalibrationChannel._7A:
                DpsChannelRegister.WriteBitRangeParallel(4, 15, 0, 8576, true, 0, BoardDevice.AD5560, true);
                break;
              case CalibrationChannel._3A:
                DpsChannelRegister.WriteBitRangeParallel(4, 15, 0, 32640, true, 0, BoardDevice.AD5560, true);
                break;
              case CalibrationChannel._3_35A:
              case CalibrationChannel._350mA:
              case CalibrationChannel._35mA:
              case CalibrationChannel._3500uA:
                DpsChannelRegister.WriteBitRangeParallel(4, 15, 0, 0, true, 0, BoardDevice.AD5560, true);
                break;
            }
            break;

          case SmuCommand.SetGate:
            // Only the two listed gate states write register 1 bit 11; any other GateState value
            // does nothing.
            switch ((GateState)dataIntoCardControlFunction[0])
            {
              case GateState.OutputGateOn:
                DpsChannelRegister.WriteBitRangeParallel(1, 11, 11, 1, true, 0, BoardDevice.AD5560, true);
                break;
              case GateState.OutputGateOff:
                DpsChannelRegister.WriteBitRangeParallel(1, 11, 11, 0, true, 0, BoardDevice.AD5560, true);
                break;
            }
            break;

          case SmuCommand.SetMode:
            switch ((ForceMode)dataIntoCardControlFunction[0])
            {
              // ClampDischargeOn clears register 2 bit 15 and puts 0x0A into bits 8..5. This is
              // the same 0x0A that ShutDown and Reset write first.
              case ForceMode.ClampDischargeOn:
                DpsChannelRegister.WriteBitRangeParallel(2, 15, 15, 0, true, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(2, 8, 5, 0x0A, true, 0, BoardDevice.AD5560, true);
                break;
              case ForceMode.ForceV:
              case ForceMode.ForceV_MeasureI:
              case ForceMode.ForceV_MeasureV:
              case ForceMode.ForceI:
              case ForceMode.ForceI_MeasureI:
              case ForceMode.ForceI_MeasureV:
              case ForceMode.ForceI_MeasureV_CompareI:
                {
                  // Read and save current status
                  List<List<int>> modeStatusReadBack;
                  // The previous bits 8..5 are read before the overwrite and returned to the
                  // caller. Passing that list back as element 1 of a ModeSave call restores it.
                  DpsChannelRegister.ReadBitRangeValues(2, 8, 5, out modeStatusReadBack, BoardDevice.AD5560, true);
                  DpsChannelRegister.WriteBitRangeParallel(2, 15, 15, 1, true, 0, BoardDevice.AD5560, true);
                  // The new field is 0x08 OR'd with the enum's integer value. For example, a value
                  // of 3 gives 0x08 | 3 = 0x0B.
                  DpsChannelRegister.WriteBitRangeParallel(2, 8, 5, (0x08) | (int)(ForceMode)dataIntoCardControlFunction[0], true, 0, BoardDevice.AD5560, true);

                  // For these modes resultBackFromCard holds one element: the per-card,
                  // per-channel readback of the old mode bits.
                  resultBackFromCard.Clear();
                  resultBackFromCard.Add(modeStatusReadBack);
                  break;
                }
              case ForceMode.ModeSave:
                // Force Mode
                if ((List<List<int>>)dataIntoCardControlFunction[1] != null)
                {
                  // ModeSave needs at least two elements: element 0 is the ForceMode, element 1 is
                  // a saved mode list or null to skip. Fewer elements make the index throw, which
                  // is then only logged.
                  DpsChannelRegister.WriteBitRangeValues(2, 8, 5, (List<List<int>>)dataIntoCardControlFunction[1], true, 0, BoardDevice.AD5560, true);
                }
                // Measure Mode
                if (dataIntoCardControlFunction.Count == 3 && (List<List<int>>)dataIntoCardControlFunction[2] != null)
                {
                  // An optional third element restores register 3 bit 11. It is written only when
                  // the argument list has exactly three entries and that entry is not null.
                  DpsChannelRegister.WriteBitRangeValues(3, 11, 11, (List<List<int>>)dataIntoCardControlFunction[2], true, 0, BoardDevice.AD5560, true);
                }
                break;
            }
            break;

          case SmuCommand.MeterGetResult:
            {
              //Use BRAM sync.
              RegisterBitCodec.WriteRegisterBits(544, 1, false, true, 0, null);

              // Register 512 is read through fpgaBoard1LSB and mapped into one raw int per channel
              // name. That dictionary is what ConvertSingleResults turns into values below.
              List<List<int>> operateCardSetStatus;
              RegisterBitCodec.ReadRegisterBits(512, out operateCardSetStatus, AccessMode.fpgaBoard1LSB);
              Dictionary<string, int> operateCardSetStatusByChannel;
              MeterDataLoader.MapChannelData<int>(operateCardSetStatus, out operateCardSetStatusByChannel);
              List<List<int>> measureByteChannelNumber = new List<List<int>>();
              // The measure mode is not passed in. It is resolved from register 2 bits 8..5, the
              // field SetMode writes, and stored in ChannelMeterState, where GetCurrentMode reads
              // it back.
              DpsChannelRegister.ReadBitRangeValues(2, 8, 5, out measureByteChannelNumber, BoardDevice.AD5560, true);
              ChannelMeterState.ResolveMeterMode(measureByteChannelNumber);

              // Voltage-like, temperature and HIGHZ modes convert the raw data alone. Only Current
              // needs the extra per-channel inputs read in its case.
              MeasureChannel getResultMode = ChannelMeterState.GetCurrentMode();
              switch (getResultMode)
              {
                case MeasureChannel.Voltage:
                case MeasureChannel.KSENSE:
                case MeasureChannel.DUTGNDSENSE:
                case MeasureChannel.DIAGA:
                case MeasureChannel.DIAGB:
                  // The three trailing nulls stand for the force-offset, gain-bit and
                  // current-range dictionaries that only the Current case supplies.
                  MeterDataLoader.ConvertSingleResults(operateCardSetStatusByChannel, ChannelMeterState.GetCurrentMode(), out Dictionary<string, double> voltageMeasureValue, null, null, null);
                  resultBackFromCard.Clear();
                  resultBackFromCard.Add(voltageMeasureValue);
                  break;
                case MeasureChannel.Current:
                  //Get the FV constant, the gain bits and the current range.
                  List<List<int>> forceOffsetRegisterValue;
                  // The current conversion needs three per-channel inputs keyed like the raw data:
                  // register 11 (also read as the FV constant elsewhere), the gain bits in
                  // register 1 bits 13..12, and the range in register 2 bits 13..11.
                  DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out forceOffsetRegisterValue, BoardDevice.AD5560, true);
                  Dictionary<string, int> forceOffsetByChannel;
                  MeterDataLoader.MapChannelData<int>(forceOffsetRegisterValue, out forceOffsetByChannel);
                  List<List<int>> gainBitsRegisterValue;
                  DpsChannelRegister.ReadBitRangeValues(1, 13, 12, out gainBitsRegisterValue, BoardDevice.AD5560, true);
                  Dictionary<string, int> gainBitsByChannel;
                  MeterDataLoader.MapChannelData<int>(gainBitsRegisterValue, out gainBitsByChannel);
                  List<List<int>> currentRangeRegisterValue;
                  DpsChannelRegister.ReadBitRangeValues(2, 13, 11, out currentRangeRegisterValue, BoardDevice.AD5560, true);
                  Dictionary<string, int> currentRangeByChannel;
                  MeterDataLoader.MapChannelData<int>(currentRangeRegisterValue, out currentRangeByChannel);
                  MeterDataLoader.ConvertSingleResults(operateCardSetStatusByChannel, ChannelMeterState.GetCurrentMode(),
                      out Dictionary<string, double> currentMeasureValue,
                      forceOffsetByChannel, gainBitsByChannel, currentRangeByChannel);
                  resultBackFromCard.Clear();
                  resultBackFromCard.Add(currentMeasureValue);
                  break;
                case MeasureChannel.TSENSE:
                  MeterDataLoader.ConvertSingleResults(operateCardSetStatusByChannel, ChannelMeterState.GetCurrentMode(), out Dictionary<string, double> tSenseMeasureValue, null, null, null);
                  resultBackFromCard.Clear();
                  resultBackFromCard.Add(tSenseMeasureValue);
                  break;
                case MeasureChannel.HIGHZ:
                  MeterDataLoader.ConvertSingleResults(operateCardSetStatusByChannel, ChannelMeterState.GetCurrentMode(), out Dictionary<string, double> highZMeasureValue, null, null, null);
                  resultBackFromCard.Clear();
                  resultBackFromCard.Add(highZMeasureValue);
                  break;
                default:
                  // An unsupported mode is logged and no measurement is added. This path also
                  // skips the Clear, so the status below is appended after whatever the list
                  // already held.
                  string meterModeMessage = ErrorMessages.MeterModeNotSupport();
                  getResultMode = ChannelMeterState.GetCurrentMode();
                  ErrorLog.ReportStringPair("GetResult", String.Format(meterModeMessage, getResultMode.ToString(), "Voltage,Current,TSENSE"));
                  break;
              }

              // Four checks build a mask: open sense 1, Kelvin 2, current clamp 4, over
              // temperature 8. For example, open sense plus clamp gives 1 + 4 = 5.
              int getResultStatus = 0;
              SenseChecks.CheckOpenSense("GetResult", out bool openSenseFail, out Dictionary<string, int> openSenseResult);
              SenseChecks.CheckDgsSenseKelvin("GetResult", out bool kelvinSenseFail, out Dictionary<string, int> kelvinSenseResult);
              SenseChecks.CheckCurrentClamp("GetResult", out bool currentClampFail, out Dictionary<string, int> currentClampResult);
              SenseChecks.CheckOverTemperature("GetResult", out bool overTemperatureFail, out Dictionary<string, int> overTemperatureResult);

              if (openSenseFail)
              {
                getResultStatus += 1;
              }
              if (kelvinSenseFail)
              {
                getResultStatus += 2;
              }
              if (currentClampFail)
              {
                getResultStatus += 4;
              }
              if (overTemperatureFail)
              {
                getResultStatus += 8;
              }
              // In the supported modes the result is [measurement dictionary, status int], in that
              // order.
              resultBackFromCard.Add(getResultStatus);
              break;
            }

          case SmuCommand.SetVoltageRange:
            switch ((SupplyRailSelect)dataIntoCardControlFunction[0])
            {
              case SupplyRailSelect.N5V_P5V:
                break;
              case SupplyRailSelect.N2V_P7V:
                break;
            }
            break;

          // Meter
          case SmuCommand.MeterGetTemperatureByGPO:
            {
              //Read GPO temp
              DpsChannelRegister.ReadBitRangeValues(3, 11, 11, out List<List<int>> temperaturebyteRead, BoardDevice.AD5560, true);
              //Clear GPO temp flag
              DpsChannelRegister.WriteBitRangeParallel(3, 11, 11, 0, true, 0, BoardDevice.AD5560, true);
              // DpsChannelMeter reads the flags by channel name.
              MeterDataLoader.MapChannelData<double>(temperaturebyteRead.Select(flags => flags.Select(flag => (double)flag).ToList()).ToList(), out Dictionary<string, double> temperatureByChannel);
              // The flags were read before being cleared to 0, so the dictionary holds them as
              // they stood when the command arrived, with each int turned into a double.
              resultBackFromCard.Clear();
              resultBackFromCard.Add(temperatureByChannel);
              break;
            }

          case SmuCommand.TemperatureMeterGetResult:
            {
              // Register 768 is read through fpgaBoard1MSB (unlike the LSB access MeterGetResult
              // uses), decoded into doubles and keyed by channel.
              RegisterBitCodec.ReadRegisterBits(768, out List<List<int>> temperatureReadBack, AccessMode.fpgaBoard1MSB);

              List<List<double>> returnV;
              SampleConverter.DecodeBitFields(temperatureReadBack, out returnV);

              Dictionary<string, double> averageV;
              MeterDataLoader.MapChannelData<double>(returnV, out averageV);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(averageV);
              break;
            }

          case SmuCommand.TSENSESelect:
            // TSENSESelect and DiagSelect write different fields of register 7 (bits 11..7 and
            // 15..12), so one selection does not overwrite the other.
            DpsChannelRegister.WriteBitRangeParallel(7, 11, 7, (int)(TransistorTestSelect)dataIntoCardControlFunction[0], true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.DiagSelect:
            DpsChannelRegister.WriteBitRangeParallel(7, 15, 12, (int)(BlockSelectLow)dataIntoCardControlFunction[0], true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.SetVoltage:
            {
              // The requested voltage (a boxed double in element 0) is turned into per-channel
              // codes from each channel's register 11 value. The codes go to register 8 with
              // WriteBitRangeValues, so channels can receive different codes.
              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out List<List<int>> readBack, BoardDevice.AD5560, true);
              SampleConverter.ApplyOffsets((double)dataIntoCardControlFunction[0], readBack, out List<List<int>> resultBack);
              DpsChannelRegister.WriteBitRangeValues(8, 15, 0, resultBack, false, 0, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.SetCurrentClampEnable:
            // Set Current Clamp Control to Enable current clamp
            bool enableCurrentClamp = (bool)dataIntoCardControlFunction[0];
            // Register 2 bit 4 holds the clamp enable. SetCurrentClamp sets it to 1 after loading
            // limits, and SlavehiZ clears it.
            switch (enableCurrentClamp)
            {
              case false:
                DpsChannelRegister.WriteBitRangeParallel(2, 4, 4, 0, true, 0, BoardDevice.AD5560, true);
                break;
              case true:
                DpsChannelRegister.WriteBitRangeParallel(2, 4, 4, 1, true, 0, BoardDevice.AD5560, true);
                break;
            }
            break;

          case SmuCommand.SetCurrentClamp:
            {
              // Each channel's current range is read and looked up into a per-channel list of
              // doubles. These, with the register 11 value and gain bits, turn the requested
              // limits into codes.
              DpsChannelRegister.ReadBitRangeValues(2, 13, 11, out List<List<int>> readCurrentRange, BoardDevice.AD5560, true);
              SampleConverter.LookupValues(readCurrentRange, out List<List<double>> senseResistors);

              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out List<List<int>> readFV, BoardDevice.AD5560, true);
              DpsChannelRegister.ReadBitRangeValues(1, 13, 12, out List<List<int>> readGainBits, BoardDevice.AD5560, true);

              // Send current clamp data
              SampleConverter.EncodeSamples((double)dataIntoCardControlFunction[0], senseResistors, readFV, readGainBits, out List<List<int>> clampHighCodes);
              SampleConverter.EncodeSamples((double)dataIntoCardControlFunction[1], senseResistors, readFV, readGainBits, out List<List<int>> clampLowCodes);

              // Element 1 (low limit) goes to register 13 and element 0 (high limit) to register
              // 16, low first, with a 2-unit wait after each. Only then is the clamp enabled.
              DpsChannelRegister.WriteBitRangeValues(13, 15, 0, clampLowCodes, false, 0, BoardDevice.AD5560, true);
              Teldetra.Dps.Dps.Wait(2);
              DpsChannelRegister.WriteBitRangeValues(16, 15, 0, clampHighCodes, false, 0, BoardDevice.AD5560, true);
              Teldetra.Dps.Dps.Wait(2);

              // Set current clamp enable
              DpsChannelRegister.WriteBitRangeParallel(2, 4, 4, 0x01, true, 0, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.GetVoltage:
            {
              // The register 11 constant and register 80 readback are both keyed by channel, then
              // combined per channel by ComputeFormulaResults.
              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out List<List<int>> readBackFVconstant, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackFVconstant, out Dictionary<string, int> ForceVoltageConstant);
              DpsChannelRegister.ReadBitRangeValues(80, 15, 0, out List<List<int>> readBackSMUData, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackSMUData, out Dictionary<string, int> smuData);
              MeterDataLoader.ComputeFormulaResults(smuData, out Dictionary<string, double> ForceVoltage, ForceVoltageConstant);

              resultBackFromCard.Clear();
              resultBackFromCard.Add(ForceVoltage);
              break;
            }

          case SmuCommand.GetCurrentRange:
            {
              // Returns register 2 bits 13..11 per channel, the same field SetCurrentRange writes
              // from the CalibrationChannel value.
              DpsChannelRegister.ReadBitRangeValues(2, 13, 11, out List<List<int>> readBackFIconstantSetting, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackFIconstantSetting, out Dictionary<string, int> ForceCurrentRange);

              resultBackFromCard.Clear();
              resultBackFromCard.Add(ForceCurrentRange);
              break;
            }

          case SmuCommand.GetForceMode:
            {
              // Returns register 2 bit 15 per channel. SetMode sets it to 1 for the force modes;
              // ClampDischargeOn and SlavehiZ clear it.
              DpsChannelRegister.ReadBitRangeValues(2, 15, 15, out List<List<int>> readBackForceModeSetting, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackForceModeSetting, out Dictionary<string, int> forceMode);

              resultBackFromCard.Clear();
              resultBackFromCard.Add(forceMode);
              break;
            }

          case SmuCommand.GetGate:
            {
              DpsChannelRegister.ReadBitRangeValues(1, 11, 11, out List<List<int>> readBackGateSetting, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackGateSetting, out Dictionary<string, int> forceGate);

              resultBackFromCard.Clear();
              resultBackFromCard.Add(forceGate);
              break;
            }

          case SmuCommand.GetMeterMode:
            {
              // Reads bits 7..5 of register 2, one bit narrower than the 8..5 field that SetMode
              // writes and MeterGetResult reads.
              DpsChannelRegister.ReadBitRangeValues(2, 7, 5, out List<List<int>> readBackMeterModeSetting, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackMeterModeSetting, out Dictionary<string, int> meterMode);

              resultBackFromCard.Clear();
              resultBackFromCard.Add(meterMode);
              break;
            }

          case SmuCommand.GetConnected:
            {
              // Collects the three switch states that Connect, ConnectHighSense and Disconnect
              // change: register 3 bit 8, and board registers 1280 and 1284 read directly.
              DpsChannelRegister.ReadBitRangeValues(3, 8, 8, out List<List<int>> readBackSZSenseSwitch, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackSZSenseSwitch, out Dictionary<string, int> szSenseSwitchValue);
              RegisterBitCodec.ReadRegisterBits(1280, out List<List<int>> readBackDUTSenseSwitch, AccessMode.fpgaBoardDirect);
              MeterDataLoader.MapChannelData<int>(readBackDUTSenseSwitch, out Dictionary<string, int> dutSenseSwitchValue);
              RegisterBitCodec.ReadRegisterBits(1284, out List<List<int>> readBackDUTCALSenseSwitch, AccessMode.fpgaBoardDirect);
              MeterDataLoader.MapChannelData<int>(readBackDUTCALSenseSwitch, out Dictionary<string, int> dutCalSenseSwitchValue);
              // PackChannelFlags merges the three per-channel dictionaries into one int per
              // channel name, which is the only element returned.
              MeterDataLoader.PackChannelFlags(dutSenseSwitchValue, dutCalSenseSwitchValue, szSenseSwitchValue, out Dictionary<string, int> connecteResult);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(connecteResult);
              break;
            }

          case SmuCommand.GetCurrentClamp:
            {
              // Read current clamp data
              DpsChannelRegister.ReadBitRangeValues(2, 13, 11, out List<List<int>> readBackCurrentRange, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackCurrentRange, out Dictionary<string, int> currentRangeValue);
              DpsChannelRegister.ReadBitRangeValues(1, 13, 12, out List<List<int>> readBackMeasureRange, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackMeasureRange, out Dictionary<string, int> measureRangeValue);

              // Register 16 is read as the high limit and 13 as the low, matching where
              // SetCurrentClamp writes them. Both are scaled with the same range and gain-bit
              // dictionaries.
              DpsChannelRegister.ReadBitRangeValues(16, 15, 0, out List<List<int>> readBackHiBData, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackHiBData, out Dictionary<string, int> hiBDataValue);
              DpsChannelRegister.ReadBitRangeValues(13, 15, 0, out List<List<int>> readBackLoBData, BoardDevice.AD5560, true);
              MeterDataLoader.MapChannelData<int>(readBackLoBData, out Dictionary<string, int> loBDataValue);
              Dictionary<string, double> CurrentClampHiFinal;
              Dictionary<string, double> CurrentClampLoFinal;
              MeterDataLoader.ComputeScaledValues(hiBDataValue, measureRangeValue, currentRangeValue, out CurrentClampHiFinal);
              MeterDataLoader.ComputeScaledValues(loBDataValue, measureRangeValue, currentRangeValue, out CurrentClampLoFinal);
              resultBackFromCard.Clear();
              // Result order is [high dictionary, low dictionary].
              resultBackFromCard.Add(CurrentClampHiFinal);
              resultBackFromCard.Add(CurrentClampLoFinal);
              break;
            }

          case SmuCommand.SMUKelvinOn:
            //turn on FVMU Kelvin Miss Connect SW
            RegisterBitCodec.WriteRegisterBits(1304, 1, false, true, 0, null);
            break;

          case SmuCommand.SMUKelvinOff:
            //turn off FVMU Kelvin Miss Connect SW
            RegisterBitCodec.WriteRegisterBits(1304, 0, false, true, 0, null);
            break;

          case SmuCommand.ConnectSMU:
            // Connect Force to SMU
            RegisterBitCodec.WriteRegisterBits(1312, 1, false, true, 0, null);
            // Both 1312 and 1308 are set together here and cleared together by DisconnectSMU.
            RegisterBitCodec.WriteRegisterBits(1308, 1, false, true, 0, null);
            break;

          case SmuCommand.DisconnectSMU:
            //Disconnect Force to SMU
            RegisterBitCodec.WriteRegisterBits(1312, 0, false, true, 0, null);
            RegisterBitCodec.WriteRegisterBits(1308, 0, false, true, 0, null);
            break;

          case SmuCommand.DPSCalibrationCalResistor:
            //when switch on cal one of resistor, firstly, off resistor, secondly, on calResistor
            RegisterBitCodec.WriteRegisterBits(1296, 0x00, false, true, 0, null);
            // The wait after zeroing register 1296 lets the off state settle before the new
            // resistor bit is set.
            Teldetra.Dps.Dps.Wait(2);
            // Each resistor has its own single bit (0x10 down to 0x01), so only one is ever on
            // after this command. Off, or any unlisted value, leaves 1296 at 0.
            switch ((Teldetra.Constants.CalResistor)dataIntoCardControlFunction[0])
            {
              case Teldetra.Constants.CalResistor.Off:
                break;
              case Teldetra.Constants.CalResistor._100K:
                RegisterBitCodec.WriteRegisterBits(1296, 0x10, false, true, 0, null);
                break;
              case Teldetra.Constants.CalResistor._10K:
                RegisterBitCodec.WriteRegisterBits(1296, 0x08, false, true, 0, null);
                break;
              case Teldetra.Constants.CalResistor._1K:
                RegisterBitCodec.WriteRegisterBits(1296, 0x04, false, true, 0, null);
                break;
              case Teldetra.Constants.CalResistor._100:
                RegisterBitCodec.WriteRegisterBits(1296, 0x02, false, true, 0, null);
                break;
              case Teldetra.Constants.CalResistor._2:
                RegisterBitCodec.WriteRegisterBits(1296, 0x01, false, true, 0, null);
                break;
            }
            break;

          case SmuCommand.GrdToDGSOn:
            {
              List<int> switchReadBack = new List<int>();
              // Sets the field CalConnect uses and register 3 bit 7, raises board register 1320,
              // then sets MAXSwitch subregister 0 to 255, with all eight bits on.
              DpsChannelRegister.WriteBitRangeParallel(3, 15, 15, 1, true, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(3, 7, 7, 1, true, 0, BoardDevice.AD5560, true);
              RegisterBitCodec.WriteRegisterBits(1320, 1, false, true, 0, null);
              SubRegisterController.WriteSubRegister(0, 255, BoardDevice.MAXSwitch, false);
              SubRegisterController.ReadSubRegisters(0, out switchReadBack, BoardDevice.MAXSwitch);
              break;
            }

          case SmuCommand.GrdToDGSOff:
            // The off path clears register 3 bit 15 and MAXSwitch subregister 0, and writes 1320
            // with the flag pair reversed compared with GrdToDGSOn.
            DpsChannelRegister.WriteBitRangeParallel(3, 15, 15, 0, true, 0, BoardDevice.AD5560, true);
            DpsChannelRegister.WriteBitRangeParallel(3, 7, 7, 1, true, 0, BoardDevice.AD5560, true);
            RegisterBitCodec.WriteRegisterBits(1320, 0, true, false, 0, null);
            SubRegisterController.WriteSubRegister(0, 0, BoardDevice.MAXSwitch, false);
            break;

          case SmuCommand.ShutDown:
            {
              // ShutDown first sets 0x0A in the mode field, writes 1 to register 1 bit 11, and
              // writes 0x04 to the current range. It then loads standby codes.
              DpsChannelRegister.WriteBitRangeParallel(2, 8, 5, 0x0A, true, 0, BoardDevice.AD5560, true); //HW discharge
              DpsChannelRegister.WriteBitRangeParallel(1, 11, 11, 1, true, 0, BoardDevice.AD5560, true); //force gate off
              DpsChannelRegister.WriteBitRangeParallel(2, 13, 11, 0x04, true, 0, BoardDevice.AD5560, true); //reset current range

              // Model index 0 or 1 gets one set of whole-word codes for registers 8, 11, 16 and
              // 13. Any other index gets another set and also clears board register 2400.
              int dpsModelIndex = ChannelMeterState.GetCurrentIndex();
              //The Force Modules are put into Standby Mode.
              if (dpsModelIndex == 0 || dpsModelIndex == 1)
              {
                DpsChannelRegister.WriteBitRangeParallel(8, 15, 0, 0x4500, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(11, 15, 0, 0x4500, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(16, 15, 0, 0xE8E6, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(13, 15, 0, 0x171A, false, 0, BoardDevice.AD5560, true);
              }
              else
              {
                DpsChannelRegister.WriteBitRangeParallel(8, 15, 0, 0x6200, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(11, 15, 0, 0x6200, false, 0, BoardDevice.AD5560, true);
                RegisterBitCodec.WriteRegisterBits(2400, 0x00, true, true, 0, null);
                DpsChannelRegister.WriteBitRangeParallel(16, 15, 0, 0xB473, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(13, 15, 0, 0x4B8D, false, 0, BoardDevice.AD5560, true);
              }
              // After the 5-unit wait, registers 1, 2 and 3 are overwritten whole, so all the
              // single-bit settings made by other commands are replaced here.
              Teldetra.Dps.Dps.Wait(5);
              DpsChannelRegister.WriteBitRangeParallel(1, 15, 0, 0xDA00, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(2, 15, 0, 0x8150, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(3, 15, 0, 0x0180, false, 0, BoardDevice.AD5560, true);
              RegisterBitCodec.WriteRegisterBits(1324, 0xFF, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1284, 0x00, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1280, 0x00, true, false, 0, null);
              // Register 52 is read 16 times in a row and the values are not kept. Reset repeats
              // this loop, so changes should be made to both.
              for (int i = 0; i < 16; i++)
              {
                List<List<int>> readBack;
                RegisterBitCodec.ReadRegisterBits(52, out readBack, AccessMode.byteResultBackfromfpgaboard);
              }
              break;
            }

          case SmuCommand.DpsBrdEepromWrite:
            // Element 0 and element 1 (both boxed ints) are passed in that order to the EEPROM
            // write.
            SubRegisterController.WriteSubRegister((int)dataIntoCardControlFunction[0], (int)dataIntoCardControlFunction[1], BoardDevice.EEPROM, true);
            break;

          case SmuCommand.DpsBrdEepromRead:
            {
              List<int> eepromReadBack;
              // Read results are appended without clearing resultBackFromCard, so any earlier
              // contents stay in front of the new list. The same holds for the calibration RAM and
              // alarm reads.
              SubRegisterController.ReadSubRegisters((int)dataIntoCardControlFunction[0], out eepromReadBack, BoardDevice.EEPROM);
              resultBackFromCard.Add(eepromReadBack);
              break;
            }

          case SmuCommand.DpsBrdCalBDRamWrite:
            // Two writes per call: elements 0 and 1 form the first pair and elements 2 and 3 the
            // second, so four boxed ints are required.
            SubRegisterController.WriteSubRegister((int)dataIntoCardControlFunction[0], (int)dataIntoCardControlFunction[1], BoardDevice.CalibrationBRAM, false);
            SubRegisterController.WriteSubRegister((int)dataIntoCardControlFunction[2], (int)dataIntoCardControlFunction[3], BoardDevice.CalibrationBRAM, false);
            break;

          case SmuCommand.DpsBrdCalBDRamRead:
            {
              List<int> calibrationRamReadBack;
              SubRegisterController.ReadSubRegisters((int)dataIntoCardControlFunction[0], out calibrationRamReadBack, BoardDevice.CalibrationBRAM);
              resultBackFromCard.Add(calibrationRamReadBack);
              break;
            }

          case SmuCommand.DpsBrdCalibrationReload:
            // Calibration reload writes 1 to register 1824. Enable and disable write 0 and 3 to
            // register 1840.
            RegisterBitCodec.WriteRegisterBits(1824, 1, false, true, 0, null);
            break;

          case SmuCommand.DpsBrdCalibrationEnable:
            RegisterBitCodec.WriteRegisterBits(1840, 0, false, true, 0, null);
            break;

          case SmuCommand.DpsBrdCalibrationDisable:
            RegisterBitCodec.WriteRegisterBits(1840, 3, false, true, 0, null);
            break;

          case SmuCommand.SlavehiZ:
            // SlavehiZ clears both register 2 bit 15 and the clamp enable. SlaveOn sets only bit
            // 15 back, so the clamp must be re-enabled separately.
            DpsChannelRegister.WriteBitRangeParallel(2, 15, 15, 0, true, 0, BoardDevice.AD5560, true);
            DpsChannelRegister.WriteBitRangeParallel(2, 4, 4, 0, true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.SlaveOn:
            DpsChannelRegister.WriteBitRangeParallel(2, 15, 15, 1, true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.SetMasterMode:
            {
              List<List<int>> masterFVConstant;
              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out masterFVConstant, BoardDevice.AD5560, true);
              List<List<int>> masterZeroVoltage;
              // Before the master/slave field (register 3 bits 10..9) is set to 1, register 8 is
              // loaded with each channel's code for 0 V, built the same way SetVoltage builds
              // codes.
              SampleConverter.ApplyOffsets(0d, masterFVConstant, out masterZeroVoltage);
              DpsChannelRegister.WriteBitRangeValues(8, 15, 0, masterZeroVoltage, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(3, 10, 9, 1, true, 0, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.SetSlaveMode:
            // Slave mode writes 3 into register 3 bits 10..9. Both release commands write 0.
            DpsChannelRegister.WriteBitRangeParallel(3, 10, 9, 3, true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.ReleaseMasterMode:
            {
              List<List<int>> releaseFVConstant;
              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out releaseFVConstant, BoardDevice.AD5560, true);
              List<List<int>> releaseZeroVoltage;
              SampleConverter.ApplyOffsets(0d, releaseFVConstant, out releaseZeroVoltage);
              // Releasing master also drives the output to the 0 V code first, in the same order
              // as SetMasterMode.
              DpsChannelRegister.WriteBitRangeValues(8, 15, 0, releaseZeroVoltage, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(3, 10, 9, 0, true, 0, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.ReleaseSlaveMode:
            DpsChannelRegister.WriteBitRangeParallel(3, 10, 9, 0, true, 0, BoardDevice.AD5560, true);
            break;

          case SmuCommand.DPSBoardReadAndClearAlarm:
            {
              List<List<int>> alarmReadBack;
              // The register 68 readback is appended as a per-card, per-channel list with no
              // conversion.
              DpsChannelRegister.ReadBitRangeValues(68, 15, 0, out alarmReadBack, BoardDevice.AD5560, true);
              resultBackFromCard.Add(alarmReadBack);
              break;
            }

          case SmuCommand.Reset:
            {
              // Reset runs the same sequence as ShutDown and then reads register 68 once more.
              DpsChannelRegister.WriteBitRangeParallel(2, 8, 5, 0x0A, true, 0, BoardDevice.AD5560, true); //HW discharge
              DpsChannelRegister.WriteBitRangeParallel(1, 11, 11, 1, true, 0, BoardDevice.AD5560, true); //force gate off
              DpsChannelRegister.WriteBitRangeParallel(2, 13, 11, 0x04, true, 0, BoardDevice.AD5560, true); //reset current range
              int dpsModelIndex = ChannelMeterState.GetCurrentIndex();
              //The Force Modules are put into Standby Mode.
              if (dpsModelIndex == 0 || dpsModelIndex == 1)
              {
                DpsChannelRegister.WriteBitRangeParallel(8, 15, 0, 0x4500, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(11, 15, 0, 0x4500, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(16, 15, 0, 0xE8E6, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(13, 15, 0, 0x171A, false, 0, BoardDevice.AD5560, true);
              }
              else
              {
                DpsChannelRegister.WriteBitRangeParallel(8, 15, 0, 0x6200, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(11, 15, 0, 0x6200, false, 0, BoardDevice.AD5560, true);
                RegisterBitCodec.WriteRegisterBits(2400, 0x00, true, true, 0, null);
                DpsChannelRegister.WriteBitRangeParallel(16, 15, 0, 0xB473, false, 0, BoardDevice.AD5560, true);
                DpsChannelRegister.WriteBitRangeParallel(13, 15, 0, 0x4B8D, false, 0, BoardDevice.AD5560, true);
              }
              Teldetra.Dps.Dps.Wait(5);
              DpsChannelRegister.WriteBitRangeParallel(1, 15, 0, 0xDA00, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(2, 15, 0, 0x8150, false, 0, BoardDevice.AD5560, true);
              DpsChannelRegister.WriteBitRangeParallel(3, 15, 0, 0x0180, false, 0, BoardDevice.AD5560, true);
              RegisterBitCodec.WriteRegisterBits(1324, 0xFF, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1284, 0x00, true, false, 0, null);
              RegisterBitCodec.WriteRegisterBits(1280, 0x00, true, false, 0, null);
              for (int i = 0; i < 16; i++)
              {
                List<List<int>> readBack;
                RegisterBitCodec.ReadRegisterBits(52, out readBack, AccessMode.byteResultBackfromfpgaboard);
              }
              List<List<int>> alarmClearReadBack;
              // The final register 68 read is the same read ClearAlarm does; its value is not
              // returned.
              DpsChannelRegister.ReadBitRangeValues(68, 15, 0, out alarmClearReadBack, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.GetAlarmStatus:
            {
              // Uses the Kelvin range check with 20, as Connect does, instead of the plain Kelvin
              // check that MeterGetResult uses.
              SenseChecks.CheckOpenSense("GetAlarmStatus", out bool isOpenSenseAlarm, out Dictionary<string, int> getOpenSenseAlarmResult);
              SenseChecks.CheckDgsSenseKelvinRange("GetAlarmStatus", out bool isKelvinSenseAlarm, out Dictionary<string, int> getKelvinSenseAlarmResult, 20);
              SenseChecks.CheckOverTemperature("GetAlarmStatus", out bool isOverTemperatureAlarm, out Dictionary<string, int> getOverTemperatureAlarmResult);
              SenseChecks.CheckCurrentClamp("GetAlarmStatus", out bool isCurrentClampAlarm, out Dictionary<string, int> getCurrentClampAlarmResult);
              resultBackFromCard.Clear();
              // Same bit values as MeterGetResult: open 1, Kelvin 2, clamp 4, over temperature 8.
              // Kelvin plus over temperature gives 2 + 8 = 10.
              int alarmStatus = (isOpenSenseAlarm ? 1 : 0) + (isKelvinSenseAlarm ? 2 : 0) + (isOverTemperatureAlarm ? 8 : 0) + (isCurrentClampAlarm ? 4 : 0);
              resultBackFromCard.Add(alarmStatus);
              // Result order is [mask, open-sense, Kelvin, current-clamp, over-temperature
              // dictionaries]. Note the clamp dictionary comes before over temperature, unlike the
              // order of the checks above.
              resultBackFromCard.Add(getOpenSenseAlarmResult);
              resultBackFromCard.Add(getKelvinSenseAlarmResult);
              resultBackFromCard.Add(getCurrentClampAlarmResult);
              resultBackFromCard.Add(getOverTemperatureAlarmResult);
              break;
            }

          case SmuCommand.ClearAlarm:
            {
              // Only reads register 68; nothing is returned.
              DpsChannelRegister.ReadBitRangeValues(68, 15, 0, out List<List<int>> alarmClearResult, BoardDevice.AD5560, true);
              break;
            }

          case SmuCommand.GetChannelTriggerLane:
            {
              List<List<int>> measureByte;
              // The register 0x900 readback and the int in element 0 go to PrepareChannelMapping.
              // Its string-to-string dictionary has the type GetTriggerResultArray expects as
              // element 2.
              RegisterBitCodec.ReadRegisterBits(0x900, out measureByte, AccessMode.fpgaBoard1LSB);
              MeterDataLoader.PrepareChannelMapping(measureByte, (int)dataIntoCardControlFunction[0], out Dictionary<string, string> returnData, out List<int> outBoardList, out List<List<int>> outChannelList);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(returnData);
              // The caller's own handle list object is returned as the second element, between the
              // mapping and the channel list.
              resultBackFromCard.Add(operateCardHandleIndex);
              resultBackFromCard.Add(outChannelList);
              break;
            }

          case SmuCommand.TriggerReset:
            // Sets 0x900 to 0xFF and clears the 0x920 flags that GetTriggerResultArray and
            // GetAllSampleSizeSet read. It then rebuilds channel masks from the handles stored by
            // Initialize at the top of this call.
            RegisterBitCodec.WriteRegisterBitValue(0x900, 0xFF, false, true);
            RegisterBitCodec.WriteRegisterBitValue(0x920, 0x00, false, true);
            ChannelMaskConfigurator.ConfigureChannelMasks(ChannelMeterState.GetHandles());
            break;

          case SmuCommand.SetTriggerSource:
            // Layout: element 0 is a List<int>, element 1 a List<List<int>>, element 2 the int
            // written to 0x638, and element 3 the trigger mode. Element 3 is unboxed both as int
            // and as LookupTable.TriggerMode, which the runtime allows for a boxed enum or int.
            RegisterBitOperations.WriteBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x638, (int)dataIntoCardControlFunction[2], false);
            RegisterBitCodec.WriteRegisterBitValue(0x900, (int)dataIntoCardControlFunction[3], false, true);
            RegisterBitOperations.WriteBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x600, 1, true);
            // Only SMUMaster also sets 0x608 and 0x680 to 1, after 0x600 has been set.
            if ((LookupTable.TriggerMode)dataIntoCardControlFunction[3] == LookupTable.TriggerMode.SMUMaster)
            {
              RegisterBitOperations.WriteBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x608, 1, true);
              RegisterBitOperations.WriteBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x680, 1, true);
            }
            break;

          case SmuCommand.GetTriggerMode:
            {
              // Returns the per-channel 0x900 values, the register SetTriggerSource and
              // TriggerReset write.
              RegisterBitCodec.ReadRegisterBits(0x900, out List<List<int>> readByteGetTriggerMode, AccessMode.fpgaBoard1LSB);
              MeterDataLoader.MapChannelValues(readByteGetTriggerMode, out Dictionary<string, int> ReturnTriggerMode);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(ReturnTriggerMode);
              break;
            }

          case SmuCommand.GetTriggerLaneAllSample:
            {
              // One count is read from 0x65C per lane in the element 0/1 selection. The outer
              // index of this list is used below as a card index into the register readbacks.
              RegisterBitOperations.ReadBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1],
                  0x65C, out List<List<int>> sampleCounterHWavg, false);
              // Registers 0x230 and 0x000 give one value per card. Both lists need at least as
              // many entries as sampleCounterHWavg has outer entries.
              RegisterBitCodec.ReadRegisterValues(0x230, out List<int> hardwareAverageMultiple);
              RegisterBitCodec.ReadRegisterValues(0x000, out List<int> firmwareVersions);
              for (int i = 0; i < sampleCounterHWavg.Count; i++)
              {
                for (int j = 0; j < sampleCounterHWavg[i].Count; j++)
                {
                  // The hardware-average multiple is accepted from 1 to 5000. For example, a count
                  // of 1000 with a multiple of 10 gives 100 samples. A multiple of 0 is accepted
                  // quietly only while the firmware version is below the threshold; otherwise it
                  // is reported.
                  if (hardwareAverageMultiple[i] <= 5000 && hardwareAverageMultiple[i] > 0)
                  {
                    //Therefore, the practical sample size = [HW_avg] / [HW_avg MULTIPLE]
                    sampleCounterHWavg[i][j] = sampleCounterHWavg[i][j] / hardwareAverageMultiple[i];
                  }
                  else if (!(hardwareAverageMultiple[i] == 0 && firmwareVersions[i] < 539034389))
                  {
                    // A bad multiple leaves the count undivided and is reported once for every
                    // element of that card's list, naming the slot found from the stored handle at
                    // the same index.
                    ErrorLog.ReportStringPair("Dps8.Trigger.GetSampleSize", string.Format("FPGA Hardware average {0} is out of range at slot ", hardwareAverageMultiple[i]) + CardInitializer.Cards.FindtheSlotNameByHandle((uint)ChannelMeterState.GetHandles()[i])
                        + " , " + string.Format("legal range is from 1 to {0}.", 5000));
                  }
                }
              }
              // Integer division truncates: a count of 1005 with multiple 10 becomes 100.
              resultBackFromCard.Clear();
              resultBackFromCard.Add(sampleCounterHWavg);
              break;
            }

          case SmuCommand.GetTriggerResultArray:
            {
              // Clears 0x600, which SetTriggerSource set to 1, before the sample counts are read
              // from 0x638.
              RegisterBitOperations.WriteBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x600, 0, true);
              RegisterBitOperations.ReadBitFields((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0x638, out List<List<int>> getSample, false);
              MeterDataLoader.CollectChannelIntegers((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], getSample, out Dictionary<string, int> totalSampleInThisScan);
              // Needs the 0x920 flags, each channel's register 11 value and the 0xC versions,
              // since ConvertRawSamples combines all of them with the DMA data.
              RegisterBitCodec.ReadRegisterBits(0x920, out List<List<int>> getTriggerflag, AccessMode.fpgaBoard1LSB);
              DpsChannelRegister.ReadBitRangeValues(11, 15, 0, out List<List<int>> getFVConstant, BoardDevice.AD5560, true);
              RegisterBitCodec.ReadRegisterValues(0xC, out List<int> hardwareVersions);
              int[][][] getTriggerGrid;
              // Element 3 is a List<List<int>> passed to the DMA block read; the returned
              // three-level array is regrouped into one int list per channel.
              DmaAccessor.ReadDmaBlocks((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], 0, (List<List<int>>)dataIntoCardControlFunction[3], out getTriggerGrid);
              MeterDataLoader.CollectChannelLists((List<int>)dataIntoCardControlFunction[0], (List<List<int>>)dataIntoCardControlFunction[1], getTriggerGrid, out Dictionary<string, List<int>> getTriggerArray);
              // Element 2 must be the Dictionary<string, string> mapping; the output is one list
              // of doubles per channel.
              MeterDataLoader.ConvertRawSamples(getTriggerArray, (Dictionary<string, string>)dataIntoCardControlFunction[2], totalSampleInThisScan, getTriggerflag, getFVConstant, hardwareVersions, out Dictionary<string, List<double>> saveData);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(saveData);
              // The result is [converted sample dictionary, status mask], with the same 1/2/4/8
              // coding as MeterGetResult.
              int getResultStatus = 0;
              SenseChecks.CheckOpenSense("Dps8.GetResult", out bool openSenseFail, out Dictionary<string, int> openSenseResult);
              SenseChecks.CheckDgsSenseKelvin("Dps8.GetResult", out bool kelvinSenseFail, out Dictionary<string, int> kelvinSenseResult);
              SenseChecks.CheckCurrentClamp("Dps8.GetResult", out bool currentClampFail, out Dictionary<string, int> currentClampResult);
              SenseChecks.CheckOverTemperature("Dps8.GetResult", out bool overTemperatureFail, out Dictionary<string, int> overTemperatureResult);
              if (openSenseFail)
              {
                getResultStatus += 1;
              }
              if (kelvinSenseFail)
              {
                getResultStatus += 2;
              }
              if (currentClampFail)
              {
                getResultStatus += 4;
              }
              if (overTemperatureFail)
              {
                getResultStatus += 8;
              }
              resultBackFromCard.Add(getResultStatus);
              break;
            }

          case SmuCommand.GetAllSampleSizeSet:
            {
              // Returns the per-channel 0x920 values that TriggerReset zeroes.
              RegisterBitCodec.ReadRegisterBits(0x920, out List<List<int>> getTriggerflagsample, AccessMode.fpgaBoard1LSB);
              MeterDataLoader.MapChannelValues(getTriggerflagsample, out Dictionary<string, int> TotalSampleCollect);
              resultBackFromCard.Clear();
              resultBackFromCard.Add(TotalSampleCollect);
              break;
            }

          default:
            // An unlisted command is logged and does not throw, so resultBackFromCard is left as
            // the caller passed it.
            ErrorLog.ReportStringPair("Dps8.FunctionDispatch", function.ToString() + " function don't support. Please check this function have added.");
            break;
        }
      }
      catch (SITEException)
      {
        // SITEException is the only exception type passed on to the caller.
        throw;
      }
      catch (Exception exception)
      {
        // Every other exception, including the count checks at the top and bad argument casts, is
        // logged with its stack trace and swallowed.
        ErrorLog.ReportStackTrace(exception);
      }
      finally
      {
        // Runs even after an exception. With the default true, the meter mode and handles set
        // during this call are gone when it returns, so commands that must share them need false.
        if (setAllResourceIdle)
        {
          ChannelMeterState.Reset();
        }
      }
    }
  }
}
