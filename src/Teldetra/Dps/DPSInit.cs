using System;
using Ins.Models;
using Teldetra.Constants;
using Teldetra.Dps;
using Ins.ChannelParse.ParameterCheck;
using Ins.GtPhy;
using System.Runtime.CompilerServices;
using ErrorHandler.Models;
using Diagnostics;
using DpsCardInitialization;

namespace Teldetra.Dps
{
    /// <summary>
    /// This is a class that include the DPS initialize methods.
    /// </summary>
    public class DPSInit
    {       
        /// <summary>
        /// Default to initialize the DPS cards.
        /// </summary>
        /// <returns>The result of initialization.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Init()
        {
            try
            {
                // Discovery must come before start-up. InitGtPhy runs only the discovery step.
                CardInitializer.Discover();
                CardInitializer.StartUp();

                // 0 means success and -1 means a non-site exception was logged. Site exceptions
                // are rethrown rather than returned as a code.
                return 0;
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }       
        }

        /// <summary>
        /// Initialize the slot list DPS card.
        /// </summary>
        /// <param name="slotList">"1"</param>
        /// <returns>The result of initialization.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Init(String slotList)
        {
            try
            {
                CardInitializer.Discover();
                CardInitializer.StartUp();

                //check whether the target slot list exist card or not
                CheckSlot.CheckSlotExist(slotList, CardInitializer.Cards);

                return 0;
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
                return -1;
            }
        }

        /// <summary>
        /// Only to initialize GT PHY.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitGtPhy()
        {
            try
            {
                CardInitializer.Discover();
            }
            catch ( ErrorHandler.Models.SITEException ex )
            {
                throw;
            }
            catch ( Exception ex )
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }

        /// <summary>
        /// Close the GT PHY driver.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Close()
        {
            GT.Close();
        }

        /// <summary>
        /// Local member.
        /// </summary>
        private static InitializedCardCollection dps8CardInitializedCardCollection;

        /// <summary>
        /// Get the initialized card collection.
        /// </summary>
        public static InitializedCardCollection Dps8CardInitializedCardCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Refreshed from CardInitializer on every read, so the field always mirrors the
                // current Cards value.
                dps8CardInitializedCardCollection = CardInitializer.Cards;
                return dps8CardInitializedCardCollection;
            }
        }
        public static string InstrumentMode = "";
    }
}
