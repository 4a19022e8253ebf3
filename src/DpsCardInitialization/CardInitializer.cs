/*
 * Finds DPS cards through the GT library, records facts about each card in the shared static Cards
 * collection, and then brings the cards to a working state. That work covers register defaults,
 * the EEPROM calibration load, sub-register FIFO clears, calibration data and per-channel trim
 * codes. Discover must run first because it replaces Cards and sets CardsReady, and the StartUp
 * steps read Cards.handleList or cardCout. StartUp runs its steps in a fixed order and then sets
 * isStartUpDone, so IsReady reports true only after both calls. Every catch rethrows
 * SITEException, while any other exception is logged and swallowed where it is caught.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using CardReadiness;
using CardSerialChecks;
using Device.Peripherals;
using Device.RegisterDefaults;
using Diagnostics;
using ErrorHandler.Models;
using HardwareAccess;
using Ins.Models;
using SubRegisterAccess;
using Ins.GtPhy;

namespace DpsCardInitialization
{
    /// <summary>
    /// 此类为DPS-8A的操作包装类
    /// </summary>
    internal class CardInitializer
    {
        /// <summary>
        /// Serves two purposes: it is the driver type passed to GT.Initial, and it is the value
        /// expected in each card's register 0x04. A mismatch is only logged, and the card is still
        /// kept.
        /// </summary>
        private const uint DpsDeviceId = 0x10011701;
        private const string ModuleName = "DPS8";
        /// <summary>
        /// Sizes the address and handle arrays handed to GT.Initial, so each array has room for 32
        /// entries.
        /// </summary>
        private const int MaxSlots = 32;
        /// <summary>
        /// Channels per card: ConfigureChannels loops over this many channels, and the voltage
        /// limits are sized with it.
        /// </summary>
        private const int MaxChannel = 8;
        private const int HardwareVersionOfPowerOnWithAllChannelPowerOff = 0;
        /// <summary>
        /// LoadCalibrationData compares this for equality with register 0x00. Only a card reporting
        /// exactly this value, with its EEPROM calibration flag set, takes correction values from a
        /// file.
        /// </summary>
        private const int FirmwareVersionNeedManualCalibration = 0x20191017;
        /// <summary>
        /// Polling budget for the EEPROM calibration load in WaitForCalibration; it is also quoted
        /// in the timeout message.
        /// </summary>
        private const int CalibrationTimeoutMs = 1500;

        /// <summary>
        /// 保存当前被初始化的Card的信息。
        /// </summary>
        internal static InitializedCardCollection Cards = new InitializedCardCollection();

        /// <summary>
        /// Set only by DiscoverCards: true when GT found at least one slot and the built collection
        /// reports a nonzero card count.
        /// </summary>
        internal static bool CardsReady = false;

        /// <summary>
        /// Set at the end of StartUp once every step has been called.
        /// </summary>
        private static bool isStartUpDone = false;

        internal static MergerChannelProperties ChannelProperties = new MergerChannelProperties();

        internal static bool IsReady()
        {
            // Both flags are needed, so callers see true only after Discover found cards and
            // StartUp then ran to its end.
            return CardsReady && isStartUpDone;
        }

        #region [ public interface is supplied by the LDPS ]
        /// <summary>
        /// 该函数为Initial GT动态库并搜索系统中被支持的PMU，但不建立任何连接通道。
        /// 对于DPS硬件，初始化的硬件类型为：0x10011701。
        /// </summary>
        public static void Discover()
        {
            try
            {
                // Only cards of the DPS id are searched for; failure shows to callers through
                // CardsReady, not through an exception, unless it is a SITEException.
                DiscoverCards(DpsDeviceId);
            }
            catch (SITEException ex)
            {
                //执行时抛出SITe异常。继续抛出异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// 驱动能够支持的设备的初始化。
        /// 输入：
        /// driverType  初始化的硬件类型。
        /// </summary>
        internal static void DiscoverCards(uint driverType)
        {
            bool isInitialOk = false;
            try
            {
                uint[] baseAddrList = new uint[MaxSlots];
                uint[] handleList = new uint[MaxSlots];
                uint ulRealFoundSlots = 0;

                // GT.Initial fills both arrays in place and reports how many slots it found. Only
                // that many leading entries are read later.
                GT.Initial(driverType, ref baseAddrList, ref handleList, ref ulRealFoundSlots);
                if (ulRealFoundSlots > 0)
                {
                    string dpsCardName;
                    // Cards is replaced through the out parameter with a new collection, dropping
                    // cards from any earlier discovery. dpsCardName always comes back as an empty
                    // string.
                    BuildCardCollection(baseAddrList, handleList, ulRealFoundSlots,
                        out Cards, out dpsCardName);
                    // Limits are sized by the card count and the eight channels per card.
                    VoltageLimits.VoltageRangeLimiter.InitializeLimits(Cards.cardCout, MaxChannel);
                    if (Cards.cardCout > 0)
                    {                        
                        isInitialOk = true;
                    }                    
                    else
                    {                        
                        isInitialOk = false;                        
                    }
                }
                else
                {                    
                    isInitialOk = false;                    
                }
                // If a non-SITE exception is thrown before this line, it is logged below and
                // CardsReady keeps its previous value.
                CardsReady = isInitialOk;
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// 驱动能够支持的设备的初始化。
        /// </summary>
        /// <param name="ulRealFoundSlots">
        /// 搜索到的所有被初始化的卡的数量。
        /// </param>
        /// <param name="handleList">
        /// 每个被初始化的card对应的handle。
        /// </param>
        /// <param name="baseAddrList">
        /// 每个被初始化的Card对应的基地址。
        /// </param>
        /// <param name="initializedCardCollection">
        /// 被初始化的Card的集合。
        /// </param>
        /// <param name="strBufferCardName">
        /// 始终为空字符串。
        /// </param>
        internal static void BuildCardCollection(uint[] baseAddrList, uint[] handleList, uint ulRealFoundSlots,
            out InitializedCardCollection initializedCardCollection, out string strBufferCardName)
        {
            strBufferCardName = "";            
            // Each per-card list starts empty, and each completed loop pass adds exactly one entry
            // to every list. This keeps index i of each list on the same card as handleList[i].
            initializedCardCollection = new InitializedCardCollection();
            // The count is taken from the slots GT reported, not from the number of loop passes
            // that complete.
            initializedCardCollection.cardCout = (int)ulRealFoundSlots;
            initializedCardCollection.handleList = new List<uint>();

            initializedCardCollection.slotNameList = new List<string>();
            initializedCardCollection.busIDList = new List<int>();
            initializedCardCollection.serialNoList = new List<string>();
            initializedCardCollection.calibrationFlagList = new List<bool>();

            initializedCardCollection.isNeedCalibrationForManualList = new List<bool>();
            initializedCardCollection.isCalFileExistingList = new List<bool>();

            initializedCardCollection.lngFirmwareVersionList = new List<long>();

            initializedCardCollection.maxChannel = MaxChannel;
            initializedCardCollection.moduleType = "DPS";
            initializedCardCollection.moduleName = ModuleName;

            initializedCardCollection.cardInitialized = new List<bool>();
            initializedCardCollection.intHardwareVersionList = new List<int>();            
            
            try
            {
                // One pass per found card, reading index i of both GT arrays.
                for (int i = 0; i < ulRealFoundSlots; i++)
                {
                    initializedCardCollection.handleList.Add(handleList[i]);
                    initializedCardCollection.busIDList.Add((int)baseAddrList[i]);

                    // Identify model number
                    int ulHardwareReg;
                    // Register 0x04 holds the card id. A card that does not match is reported but
                    // still recorded in every list.
                    RegisterAccessor.ReadRegister((int)handleList[i], 0x04, out ulHardwareReg);
                    if (ulHardwareReg != DpsDeviceId)
                    {
                        ErrorLog.ReportStringPair(ModuleName,
                            string.Format("Check card id fail. Get card id 0x{0:X8}, expect card id 0x{1:X8}",
                            ulHardwareReg, DpsDeviceId));
                    }

                    // Identify module location No. in PC chassis
                    int iSlotNo;
                    RegisterAccessor.ReadRegister((int)handleList[i], 0x14, out iSlotNo);
                    string strSlotName = "";
                    // A slot number from 0 to 31 becomes a name such as "1.5" for slot 5. An
                    // out-of-range number still adds an empty name, so slotNameList stays aligned
                    // with handleList.
                    if (iSlotNo < 0 || iSlotNo > 31)
                    {
                        ErrorLog.ReportStringPair(ModuleName,
                            string.Format("the slot no {0} is out of range. The legal range is 0 to 31", iSlotNo));
                    }
                    else
                    {
                        strSlotName = string.Format("1.{0}", iSlotNo);
                    }
                    initializedCardCollection.slotNameList.Add(strSlotName);

                    int intHardwareVersion;
                    RegisterAccessor.ReadRegister((int)handleList[i], 0x0C, out intHardwareVersion);

                    // Serial number, calibration flags and firmware version start as placeholders
                    // that LoadCalibrationData overwrites per card. Until then, the firmware entry
                    // holds the register 0x04 id value.
                    initializedCardCollection.serialNoList.Add("");
                    initializedCardCollection.calibrationFlagList.Add(false);
                    initializedCardCollection.isCalFileExistingList.Add(false);
                    initializedCardCollection.isNeedCalibrationForManualList.Add(false);
                    initializedCardCollection.lngFirmwareVersionList.Add(ulHardwareReg);
                    // Only the low four bits of register 0x0C are kept, so a reading of 0x23 is
                    // stored as 3. ConfigureChannels later chooses its trim table from this value.
                    initializedCardCollection.intHardwareVersionList.Add(intHardwareVersion & 0x0F);

                    if (((intHardwareVersion & 0x0F) >=
                        HardwareVersionOfPowerOnWithAllChannelPowerOff))
                    {
                        RegisterAccessor.WriteRegister((int)handleList[i], 0x22C,
                            0x08); //初始化后，force off所有通道，产生警告消息                        
                    }
                    else
                    {
                        RegisterAccessor.WriteRegister((int)handleList[i], 0x22C,
                            0x00);
                    }
                    bool isCardInitial = false;
                    // Stores whether the card already reports full power. IsPowerEnabled returns
                    // the same value it writes to the discarded out parameter.
                    initializedCardCollection.cardInitialized.Add(IsPowerEnabled((int)handleList[i], out isCardInitial));
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        /// <summary>
        /// 此接口负责初始化card.
        /// </summary>
        public static void StartUp()
        {
            try
            {
                #region
                // The steps run in this order, each using Cards as filled by Discover. Each step
                // catches and logs non-SITE exceptions itself, so a failure inside one step does
                // not stop later steps or keep isStartUpDone from being set.
                ApplyInitialSettings();
                // Writes the config registers after the reset values, then polls until the cards
                // report their EEPROM calibration load done or the timeout passes.
                WaitForCalibration();
                SetupCardOutputs();
                ReservedStep();
                // Reads each card's EEPROM by slot name, so slotNameList from BuildCardCollection
                // must already be filled.
                LoadCalibrationData();
                // Chooses trim codes from intHardwareVersionList, which BuildCardCollection
                // filled.
                ConfigureChannels();
                isStartUpDone = true;
                #endregion
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }        

        /// <summary>
        /// 此接口用于搜索slot列表中每个slot上的card的上电状态.
        /// </summary>
        /// <param name="slotList">slotList为card的handle列表。</param>
        /// <param name="dicCardAvailableInAssignedSlots">
        /// Key 为slotList[x]对应的Slot名称。
        /// Value 用于当前的Slot上的Card是否已上电.
        /// </param>
        internal static void GetPowerStatus(List<int> slotList, 
            out Dictionary<string, bool> dicCardAvailableInAssignedSlots)
        {
            // Keys are slot names looked up from each handle. Dictionary.Add throws
            // ArgumentException if two handles yield the same name, and this method does not catch
            // it. An empty slotList gives an empty dictionary.
            dicCardAvailableInAssignedSlots = new Dictionary<string, bool>();
            for (int i = 0; i < slotList.Count; i++)
            {
                bool isCardInitial = false;
                // Only the out value is used here; the return value is the same flag.
                IsPowerEnabled(slotList[i], out isCardInitial);
                dicCardAvailableInAssignedSlots.Add(
                    Cards.FindtheSlotNameByHandle((uint)slotList[i]), isCardInitial);
            }            
        }

        /// <summary>
        /// 此接口用于向所有Card写入复位寄存器值。
        /// </summary>
        internal static void ApplyInitialSettings()
        {
            try
            {
                // Each reset entry is written to every card handle in one call, in the enumeration
                // order of ResetValues. The key is the register address and the value is the data.
                for (int i = 0; i < RegisterDefaults2.ResetValues.Count; i++)
                {
                    RegisterAccessor.WriteRegisters(Cards.handleList,
                        RegisterDefaults2.ResetValues.ElementAt(i).Key,
                        RegisterDefaults2.ResetValues.ElementAt(i).Value);
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// 此接口用于向所有Card逐个写入清除寄存器值，每次写入后等待100ms。
        /// </summary>
        internal static void ApplyDelayedSettings()
        {
            try
            {
                for (int i = 0; i < RegisterDefaults2.ClearedValues.Count; i++)
                {
                    RegisterAccessor.WriteRegisters(Cards.handleList,
                        RegisterDefaults2.ClearedValues.ElementAt(i).Key,
                        RegisterDefaults2.ClearedValues.ElementAt(i).Value);
                    // The pause follows every entry, so five cleared values take at least 500 ms
                    // beyond the writes themselves.
                    Thread.Sleep(100);
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// 此接口用于写入配置寄存器，并等待所有Card从EEPROM加载校准数据完成。
        /// </summary>
        internal static void WaitForCalibration()
        {
            try
            {
                bool isLoadCalibrationRequested = false;
                // Config registers go to all cards in the collection's enumeration order. A write
                // to 0x10 is followed by a pause, and a write to 0x720 marks that a calibration
                // load was started and must be polled.
                foreach (KeyValuePair<uint, int> pair in RegisterDefaults2.ConfigRegisterValues)
                {
                    RegisterAccessor.WriteRegisters(Cards.handleList, pair.Key, pair.Value);
                    if (pair.Key == 0x10)
                    {
                        Teldetra.Dps.Dps.Wait(500);
                    }
                    if (pair.Key == 0x720)
                    {
                        isLoadCalibrationRequested = true;
                    }
                }
                if (isLoadCalibrationRequested)
                {
                    // One flag per card records whether register 0x724 has read 1. A card once
                    // seen as loaded is not read again on later passes.
                    List<bool> loadedList = Enumerable.Repeat(false, Cards.handleList.Count).ToList();
                    bool isAllLoaded = false;
                    SiteTimer.TimerOut timer = new SiteTimer.TimerOut(CalibrationTimeoutMs);
                    timer.Restart();
                    // The do-while makes at least one full pass even if the timer has already
                    // expired. IndexOf(false) returns -1 only when every flag is true, so with no
                    // cards the wait ends on the first pass.
                    do
                    {
                        for (int i = 0; i < Cards.handleList.Count; i++)
                        {
                            if (!loadedList[i])
                            {
                                int status;
                                RegisterAccessor.ReadRegister((int)Cards.handleList[i], 0x724, out status);
                                loadedList[i] = status == 1;
                            }
                        }
                        if (loadedList.IndexOf(false) == -1)
                        {
                            isAllLoaded = true;
                            break;
                        }
                    } while (!timer.IsTimeOut());
                    timer.Close();
                    if (!isAllLoaded)
                    {
                        // Cards still unloaded after the 1500 ms budget are named by slot and
                        // joined with commas, as in "1.3,1.7", in the raised error.
                        List<string> timeoutSlots = new List<string>();
                        for (int i = 0; i < Cards.handleList.Count; i++)
                        {
                            if (!loadedList[i])
                            {
                                timeoutSlots.Add(Cards.FindtheSlotNameByHandle(Cards.handleList[i]));
                            }
                        }
                        ErrorLog.RaiseThreeStrings("load eeprom calibration data", "Dps8 initialization",
                            string.Format("card {0} load calibration data timeout, timeout time is {1} ms",
                            string.Join(",", timeoutSlots), CalibrationTimeoutMs));
                    }
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// 此接口用于为每个slot上的Card清空AD5560的子寄存器FIFO。
        /// </summary>
        internal static void SetupCardOutputs()
        {
            try
            {
                Dictionary<uint, int> dicRegisterAddressAndValue = new Dictionary<uint, int>()
                { { 0x34, 0x00} };
                for (int i = 0; i < (uint)Cards.cardCout; i++)
                {                    
                    for (int j = 0; j < dicRegisterAddressAndValue.Count; j++)
                    {                        
                        // Called once per entry of the one-entry dictionary above, so each card's
                        // AD5560 sub-register FIFO is cleared once.
                        FifoWaiter.ClearSubRegisterFifo(Cards.handleList[i], BoardDevice.AD5560, 200);
                    }
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITe异常。继续抛出异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        internal static void ConfigureChannels()
        {
            try
            {
                int result;

                for (int i = 0; i < (uint)Cards.cardCout; i++)
                {                    
                    // The low hardware nibble chooses the trim table: 0 or 1 gets
                    // TrimCodesAlternate, and 2 or more gets TrimCodesNominal. Every entry of the
                    // chosen table is written to each of the eight channels. For example, a card
                    // that read 0x23 at register 0x0C stores 3 and gets the nominal codes.
                    int majorVersion = Cards.intHardwareVersionList[i];
                    for (int j = 0; j < MaxChannel; j++)
                    {
                        if (majorVersion <= 1) //保持硬件版本1的设置
                        {
                            for (int k = 0; k < RegisterDefaults2.TrimCodesAlternate.Count; k++)
                            {
                                DpsSubRegisterFunction.WriteSubRegister(
                                    (int)Cards.handleList[i], j,
                                    (int)RegisterDefaults2.TrimCodesAlternate.ElementAt(k).Key,
                                    RegisterDefaults2.TrimCodesAlternate.ElementAt(k).Value, true);
                            }
                        }
                        else
                        {
                            for (int k = 0; k < RegisterDefaults2.TrimCodesNominal.Count; k++)
                            {                                
                                DpsSubRegisterFunction.WriteSubRegister(
                                    (int)Cards.handleList[i], j,
                                    (int)RegisterDefaults2.TrimCodesNominal.ElementAt(k).Key,
                                    RegisterDefaults2.TrimCodesNominal.ElementAt(k).Value, true);                                
                            }
                            
                        }
                        // After the trim writes for a channel, its sub-register 0x44 is read back.
                        DpsSubRegisterFunction.ReadSubRegister(
                           (int)Cards.handleList[i], j, 
                           0x44, out result, true);
                    }
                }
            }
            catch (SITEException ex)
            {
                //执行时抛出SITE异常。继续抛出此异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        internal static void ReservedStep()
        {
        }

        internal static void LoadCalibrationData()
        {
            // The folder is used only to build the file path shown in the missing-file message.
            string calibrationFilePath = Teldetra.Constants.CalibrationOffset.Folder;

            try
            {
                DataTable dtModuleData;
                for (int i = 0; i < Cards.handleList.Count; i++)
                {
                    #region Get Serial No.
                    List<string> serialNumbers;
                    // The serial number is read from the card's EEPROM by slot name. Only the
                    // first returned entry is used; a null or empty result leaves the serial as an
                    // empty string.
                    Teldetra.DpsBrd.Misc.DpsBrd.Slot(
                        Cards.slotNameList[i]).Eeprom.ReadSerialNumber(out serialNumbers);
                    if (null != serialNumbers && 0 < serialNumbers.Count)
                    {
                        if ("" != serialNumbers[0])
                        {
                            Cards.serialNoList[i] = serialNumbers[0];
                        }
                        else
                        {
                            Cards.serialNoList[i] = "";
                        }                        
                    }
                    else
                    {
                        Cards.serialNoList[i] = "";
                    }
                    LogManagement.LogHelper.WriteLog(
                        "DPS " + Cards.slotNameList[i] +
                        " serial no is " + Cards.serialNoList[i]);
                    #endregion
                    #region Get Calibration Flag
                    List<bool> calibrationFlags;
                    Teldetra.DpsBrd.Misc.DpsBrd.Slot(
                        Cards.slotNameList[i]).
                        Eeprom.GetCalibrationFlag(out calibrationFlags);
                    // A null or empty flag list counts as not calibrated. That leads to 0x03 in
                    // register 0x730 and a logged warning.
                    if (null != calibrationFlags && 0 < calibrationFlags.Count)
                    {
                        Cards.calibrationFlagList[i] = calibrationFlags[0];                        
                    }
                    else
                    {
                        Cards.calibrationFlagList[i] = false;
                    }

                    if (Cards.calibrationFlagList[i])
                    {
                        RegisterAccessor.WriteRegister(
                            (int)Cards.handleList[i],
                            0x730, 0x00); //the value 0x00 represents that calibration flag is enable.
                    }
                    else
                    {
                        RegisterAccessor.WriteRegister(
                            (int)Cards.handleList[i],
                            0x730, 0x03); //the value 0x03 represents that calibration flag is disable.
                        LogManagement.LogHelper.WriteLog(
                            "Warning : DPS " + 
                            Cards.slotNameList[i] + " calibration is false.");
                    }
                    #endregion
                    #region Evaluate the current firmwareversion is support load calibration data or not
                    int firmwareVersion;
                    // Register 0x00 gives the firmware version and replaces the id value that
                    // BuildCardCollection stored as a placeholder.
                    RegisterAccessor.ReadRegister(
                        (int)Cards.handleList[i], 0x00, out firmwareVersion);
                    Cards.lngFirmwareVersionList[i] = firmwareVersion;

                    // Manual calibration is needed only when the firmware equals 0x20191017
                    // exactly and the EEPROM flag is set. Any other version, or an unset flag,
                    // clears the manual flag and leaves isCalFileExistingList at its false
                    // placeholder.
                    if (firmwareVersion == FirmwareVersionNeedManualCalibration &&
                        Cards.calibrationFlagList[i])
                    {
                        String serialNo = Cards.serialNoList[i];
                        Cards.isNeedCalibrationForManualList[i] = true;
                        // The table is looked up by serial number, even when the serial is empty.
                        // If found, its correction values are saved for this card's handle and the
                        // file is marked present. Otherwise a file-not-found message naming
                        // folder, serial and ".csv" is reported, and the loop continues with the
                        // next card.
                        if (Teldetra.Constants.CalibrationOffset.GetCalibrationDataTable(serialNo, out dtModuleData))
                        {
                            Teldetra.Constants.CalibrationOffset.
                                SaveCorrectValueToDictionary((int)Cards.handleList[i], dtModuleData);                            
                            Cards.isCalFileExistingList[i] = true;
                        }
                        else
                        {
                            ErrorLog.ReportStringPair("Dps8.EnableSlotCalibration",
                               string.Format(Teldetra.Resources.ErrorMessages.FileNotExist(),
                               calibrationFilePath + serialNo + ".csv"));
                            
                            Cards.isCalFileExistingList[i] = false;

                        }
                    }
                    else
                    {
                        Cards.isNeedCalibrationForManualList[i] = false;
                    }
                    #endregion
                    #region Evaluate the power on status
                    bool isCardInitial = false;
                    // Power state is read again here, so cardInitialized reflects the state after
                    // the earlier StartUp writes rather than the state at discovery.
                    Cards.cardInitialized[i]= 
                    IsPowerEnabled((int)Cards.handleList[i], out isCardInitial);
                    #endregion
                }
                // Serial numbers are checked across the whole collection only after every card's
                // serial has been read in the loop.
                CardSerialChecker.CheckSerialNumbers(Cards);
            }
            catch (SITEException ex)
            {
                //执行时抛出SITe异常。继续抛出异常。
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion

        #region internal interface
        internal static bool IsPowerEnabled(int intHandle, out bool isPowerOn)
        {
            // Power counts as on only when register 0x524 reads exactly 1 and register 0x508 reads
            // exactly 0xFF. A reading such as 0x7F counts as off, and both raw values are logged.
            // The result is both returned and written to isPowerOn, so callers may use either.
            isPowerOn = false; //True->All channels of I/O module are power enabled.
                               //False->At least one channel of I/O module is not power enabled.
            int dpsEnable;
            RegisterAccessor.ReadRegister(
                intHandle,
                0x524, 
                out dpsEnable);
            
            int powerEnable;
            RegisterAccessor.ReadRegister(
                intHandle, 
                0x508,
                out powerEnable);

            if ((dpsEnable == 0x01 ) && ( powerEnable == 0xFF))
            {
                isPowerOn = true;
            }
            else
            {
                LogManagement.LogHelper.WriteLog(
                    string.Format("Register data : power enable = {0},{1}", dpsEnable, powerEnable));
                isPowerOn = false;
            }            

            return isPowerOn;
        }
        #endregion
    }
}
