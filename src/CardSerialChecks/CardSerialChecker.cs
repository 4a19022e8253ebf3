/*
 * Reports the slot names of every initialized card whose serial number is an empty string, joined
 * with commas into one message under the Dps8.CheckCardSerialNo key; nothing is reported when all
 * serials are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErrorHandler.Models;
using ErrorHandler;
using Ins.Models;
using Diagnostics;
using Ins.Resources;

namespace CardSerialChecks
{
    internal class CardSerialChecker
    {
        public static void CheckSerialNumbers(InitializedCardCollection cardCollection)
        {
            var emptySlots = new List<string>();
            try
            {
                for (int i = 0; i < cardCollection.cardCout; i++)
                {
                    // Only an exact empty string matches, so a null serial is not listed; both
                    // lists are read by the same index up to cardCout.
                    if(cardCollection.serialNoList[i]=="") emptySlots.Add(cardCollection.slotNameList[i]);
                }
                if(emptySlots.Count>0)
                {
                    ErrorLog.ReportStringPair("Dps8.CheckCardSerialNo", string.Format(ErrorMessages.CardSerialNumberNotEmpty(),string.Join(",",emptySlots)));
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception) { throw; }
        }
    }
}
