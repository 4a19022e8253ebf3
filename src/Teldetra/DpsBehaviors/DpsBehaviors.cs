using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using Teldetra.ChannelParse;
using BoardControl;
using ChannelMeter;
using HardwareVersionGrouping;
using Smu.Commands;
using DpsCardInitialization;

namespace Teldetra.DpsBehaviors
{

    /// <summary>
    /// Every method reads the static ChannelProperties and no instance state. The selection made by
    /// the latest Channels call therefore applies to every instance, including ones returned by
    /// earlier calls.
    /// </summary>
    public class DpsBehaviors
    {
        /// <summary>
        /// Filled only by Channels. The Get methods and ClearAlarm expect Channels to have run
        /// first and use whatever selection it left here.
        /// </summary>
        internal static Teldetra.Models.ChannelListProperties<DpsBehaviors> ChannelProperties = new Teldetra.Models.ChannelListProperties<DpsBehaviors>();   //채널 리스트 정보


        #region 1. GetVoltage : 설정전압 읽기
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetVoltage(out Dictionary<string, double> channelVoltage)                   //설정전압 읽기 (채널별)
        {
            // Created before the try so the out value is never null, even when an error is
            // reported and swallowed below.
            channelVoltage = new Dictionary<string, double>();
            try
            {
                Dictionary<int, List<int>> handlesByVersion = null;                                 //카드 핸들 리스트
                Dictionary<int, List<List<int>>> channelsByVersion = null;                          //카드<->슬롯 리스트
                // Channels are split into groups by hardware version, with one entry per group in
                // handlesByVersion and in channelsByVersion. The loop pairs the two by position, so
                // entry i of each must describe the same group.
                HandleReorganizer.GroupByHardwareVersion(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, out handlesByVersion, out channelsByVersion);         //핸들, 채널 리스트 정보 얻기

                // One dispatch runs per hardware group, and the results are merged into one
                // dictionary. For example, groups of 3 and 5 channels give two dispatches and 8
                // entries. An empty selection runs no dispatch and returns an empty dictionary.
                for (int i = 0; i < handlesByVersion.Count; i++)                                    //카드 수 만큼 반복
                {
                    // The meter index is set to this group's key before its dispatch and set back
                    // to -1 once its results are merged, so each group is read under its own
                    // index.
                    ChannelMeterState.SetCurrentIndex(handlesByVersion.ElementAt(i).Key);                            //계측기 핸들 지정

                    ArrayList arguments = new ArrayList();                                          //인수 정보
                    ArrayList retVal = new ArrayList();                                             //반환 정보
                    // Unlike the single-dispatch methods, the count passed here is this group's
                    // channel count, not ChannelProperties.CardCount.
                    FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                handlesByVersion.ElementAt(i).Value,                //현재 카드 및 채널번호 리스트
                                                channelsByVersion.ElementAt(i).Value,               //카드/슬롯 리스트
                                                handlesByVersion.ElementAt(i).Value.Count,          //채널 수
                                                SmuCommand.GetVoltage,                                 //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                    foreach (var retInfo in (Dictionary<string, double>)retVal[0])
                    {
                        // Add throws on a channel key that an earlier group already returned. That
                        // ArgumentException falls to the general catch, so the caller gets only
                        // the entries merged before it, and no exception.
                        channelVoltage.Add(retInfo.Key, retInfo.Value);                             //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
                    }
                    ChannelMeterState.SetCurrentIndex(-1);                                                           //계측기 핸들 초기화
                }
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                // Rethrowing with throw; keeps the SITEException's original stack trace, so it
                // reaches the caller unchanged.
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                // Any other exception is logged and not rethrown. The caller continues with
                // whatever the output dictionary held when it was raised.
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 2. GetGate : GATE 상태 읽기
        /// <summary>
        ///  Gate 상태 읽기 (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetGate(out Dictionary<string, int> channelGate)                             //Gate 상태 읽기 (채널별)
        {
            channelGate = new Dictionary<string, int>();
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                // A single dispatch covers the whole selection using the card count, with no
                // hardware-version grouping.
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.GetGate,                                    //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                // The returned dictionary replaces the empty one. If the dispatch or the cast
                // throws, the caller keeps the empty dictionary created above.
                channelGate = (Dictionary<string, int>)retVal[0];                               //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 3. GetConnected : Connected 상태 읽기
        /// <summary>
        /// Connected 상태 읽기 (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetConnected(out Dictionary<string, int> channelConnected)                   //Connected 상태 읽기 (채널별)
        {
            channelConnected = new Dictionary<string, int>();
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.GetConnected,                               //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                // As in GetGate, a failure before this assignment leaves the caller with the empty
                // dictionary.
                channelConnected = (Dictionary<string, int>)retVal[0];                          //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 4. GetCurrentRange : Current Range 읽기
        /// <summary>
        /// Current Range 읽기 (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetCurrentRange(out Dictionary<string, int> channelCurrentRange)             //Current Range 읽기 (채널별)
        {
            channelCurrentRange = new Dictionary<string, int>();
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.GetCurrentRange,                            //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                channelCurrentRange = (Dictionary<string, int>)retVal[0];                       //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 5. GetForceMode: Foce Mode 읽기
        /// <summary>
        /// Foce Mode 읽기 (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetForceMode(out Dictionary<string, int> channelForceMode)                   //Foce Mode 읽기 (채널별)
        {
            channelForceMode = new Dictionary<string, int>();
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.GetForceMode,                               //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                channelForceMode = (Dictionary<string, int>)retVal[0];                          //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 6. GetMeterMode : Meter Mode 읽기
        /// <summary>
        /// Meter Mode 읽기 (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetMeterMode(out Dictionary<string, int> channelMeterMode)                   //Meter Mode 읽기 (채널별)
        {
            channelMeterMode = new Dictionary<string, int>();
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.GetMeterMode,                               //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);

                channelMeterMode = (Dictionary<string, int>)retVal[0];                          //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 7. GetCurrentClamp: 설정 전류 Clamp 읽기
        /// <summary>
        /// 설정 전류 Clamp 읽기
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void GetCurrentClamp(out Dictionary<string, double> channelCurrentClampHi, out Dictionary<string, double> channelCurrentClampLow)            //설정 전류 Clamp 읽기
        {
            // Both outputs are created before the try, so neither is null when an error is
            // swallowed.
            channelCurrentClampHi = new Dictionary<string, double>();
            channelCurrentClampLow = new Dictionary<string, double>();
            try
            {
                Dictionary<int, List<int>> handlesByVersion = null;                                 //카드 핸들 리스트
                Dictionary<int, List<List<int>>> channelsByVersion = null;                          //카드<->슬롯 리스트
                HandleReorganizer.GroupByHardwareVersion(ChannelProperties.HandleList, ChannelProperties.ChannelNoList, out handlesByVersion, out channelsByVersion);         //핸들, 채널 리스트 정보 얻기

                // Same per-group pattern as GetVoltage: select the group's meter index, dispatch,
                // merge, then reset to -1.
                for (int i = 0; i < handlesByVersion.Count; i++)                                    //카드 수 만큼 반복
                {
                    KeyValuePair<int, List<int>> KeyPairHandle = handlesByVersion.ElementAt(i);
                    ChannelMeterState.SetCurrentIndex(KeyPairHandle.Key);                                  //계측기 핸들 지정

                    ArrayList argumentsHi = new ArrayList();                                        //인수 정보
                    ArrayList retValHi = new ArrayList();                                           //반환 정보
                    KeyPairHandle = handlesByVersion.ElementAt(i);
                    List<int> HandleChannelNoList = KeyPairHandle.Value;
                    KeyValuePair<int, List<List<int>>> KeyPairChannel = channelsByVersion.ElementAt(i);
                    List<List<int>> SelChannelNoList = KeyPairChannel.Value;
                    KeyPairHandle = handlesByVersion.ElementAt(i);
                    FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                HandleChannelNoList,                      //현재 카드 및 채널번호 리스트
                                                SelChannelNoList,                  //카드/슬롯 리스트
                                                KeyPairHandle.Value.Count,                //채널 수
                                                SmuCommand.GetCurrentClamp,                                 //실제 호출 함수
                                                argumentsHi,                                    //인수 정보
                                                ref retValHi,                                   //반환 정보
                                                true);
                    // A single dispatch returns both limits per channel: retValHi[0] holds the
                    // high clamp and retValHi[1] the low clamp.
                    foreach (var retInfo in (Dictionary<string, double>)retValHi[0])
                    {
                        // If a repeated key throws here, Hi already holds this group's entries
                        // while Low does not, so the two outputs can differ in size.
                        channelCurrentClampHi.Add(retInfo.Key, retInfo.Value);                      //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
                    }
                    foreach (var retInfo in (Dictionary<string, double>)retValHi[1])
                    {
                        channelCurrentClampLow.Add(retInfo.Key, retInfo.Value);                     //반환 Dictionary에 채널에 대한 정보 뽑아내서 입력
                    }
                    ChannelMeterState.SetCurrentIndex(-1);                                                           //계측기 핸들 초기화
                }
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 8. ClearAlarm: Alarm Clear
        /// <summary>
        /// Alarm Clear (채널별)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]                                                  //함수 Inline 금지 ==> StackTrace에서 함수 정보 보이게 하기 위함
        public void ClearAlarm()                                                                   //Alarm Clear (채널별)
        {
            try
            {
                ArrayList arguments = new ArrayList();                                          //인수 정보
                ArrayList retVal = new ArrayList();                                             //반환 정보
                // This sends to every selected channel and returns nothing, so a failure other
                // than SITEException shows only in the error log.
                FunctionDispatcher.DispatchFunction(                                                    //함수 호출
                                                ChannelProperties.HandleList,                   //핸들 리스트
                                                ChannelProperties.ChannelNoList,                //채널번호 리스트
                                                ChannelProperties.CardCount,                    //카드 수
                                                SmuCommand.ClearAlarm,                                 //실제 호출 함수
                                                arguments,                                          //인수 정보
                                                ref retVal,                                         //반환 정보
                                                true);
            }
            catch (SITEException)                                                                           //함수 내 발생 오류는 Pass
            {
                throw;
            }
            catch (Exception ex)                                                                            //그 외 오류는 오류 발생 처리
            {
                Diagnostics.ErrorLog.ReportStackTrace(ex);           //에러 발생
            }
        }
        #endregion

        #region 9. Channels : 채널 리스트, string -> int[]
        /// <summary>
        /// Channels
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DpsBehaviors Channels(string channelList)
        {
            string errorString = "";

            // Runs before parsing, which reads CardInitializer.Cards to resolve the channel list.
            CardValidation.CardChecker.CheckResourceParse();
            // Parsing writes the handle list, channel numbers and card count into the shared
            // ChannelProperties through the ref argument, replacing the previous selection for all
            // callers.
            Channel<DpsBehaviors>.ParseSingleChannels(channelList, CardInitializer.Cards, ref ChannelProperties, ref errorString);

            // The returned object holds no state of its own. It exists so a call can follow
            // directly on the result of Channels.
            ChannelProperties.ObjChannels = new DpsBehaviors();
            return ChannelProperties.ObjChannels;
        }
        #endregion
    }
}
