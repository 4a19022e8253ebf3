/*
 * Checks DPS8 cards before use. One method asks the card initializer for each card's power state
 * and turns the unpowered slots into an error message for the caller. The other reports to the
 * error log when no cards were found. In CheckResourceParse, SITEException is rethrown and other
 * exceptions are logged as stack traces and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorHandler.Models;
using ErrorHandler;
using Diagnostics;
using DpsCardInitialization;
using Ins.Resources;

namespace CardValidation
{
    internal class CardChecker
    {
        #region ResourceParse
        public static bool CheckAllCardsPassed(List<int> handleList, out string errorMessage)
        {
            errorMessage = "";
            // An empty handle list fails at once with a fixed message, before the initializer is
            // queried.
            if (handleList.Count == 0)
            {
                errorMessage = "no card to check.";
                return false;
            }
            var allPowered = true;
            var unpoweredSlots = new List<string>();
            Dictionary<string, bool> powerStatus;
            CardInitializer.GetPowerStatus(handleList, out powerStatus);
            // Each false entry adds its key to the message; an empty dictionary from the
            // initializer makes the method return true.
            foreach (var each in powerStatus)
            {
                if (!each.Value)
                {
                    allPowered = false;
                    unpoweredSlots.Add(each.Key);
                }
            }
            if (!allPowered)
            {
                errorMessage = string.Format(ErrorMessages.CheckCardInitialized(), string.Join(",", unpoweredSlots));
            }
            return allPowered;
        }
        #endregion

        #region ResourceParse
        public static void CheckResourceParse()
        {
            try
            {
                if (CardInitializer.Cards.cardCout == 0)
                {
                    ErrorLog.ReportStringPair("Dps8.ResourceParse", string.Format(ErrorMessages.CardNotExist(), "DPS8", "DPS8"));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                ErrorLog.ReportStackTrace(ex);
            }
        }
        #endregion
    }
}
