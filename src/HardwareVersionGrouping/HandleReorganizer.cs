/*
 * Splits parallel per-handle input lists into dictionaries keyed by the hardware version of each
 * handle's card, as recorded in CardInitializer.Cards. Each handle's position in Cards.handleList
 * selects the version at the same position in intHardwareVersionList, so those two lists must stay
 * index-aligned. Inputs are paired by index, and within each version group the entries keep their
 * order from handleList. SITEException propagates to the caller, while any other exception is
 * logged and leaves the outputs partly filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Ins.Models;
using Ins.DriverSupportUtilities;
using LogManagement;
using ErrorHandler.Models;

using DpsCardInitialization;
using Diagnostics;

namespace HardwareVersionGrouping
{
    /// <summary>
    /// Methods for reorganizing objects by board version.
    /// </summary>
    internal class HandleReorganizer
    {
        /// <summary>
        /// Example: handles [5, 7, 9] on cards of versions 2, 3 and 2 give outHandleList {2: [5,
        /// 9], 3: [7]}, and outpinList holds the matching pin lists under the same keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GroupByHardwareVersion(List<int> handleList, List<List<int>> pinList,
            out Dictionary<int, List<int>> outHandleList, out Dictionary<int, List<List<int>>> outpinList)
        {
            // Initialize variables. Dictionary handle, pin
            outHandleList = new Dictionary<int, List<int>>();
            // Both outputs are assigned before the try, so callers still receive usable
            // dictionaries when the catch below swallows an exception.
            outpinList = new Dictionary<int, List<List<int>>>();

            try
            {
                // handleList count
                for (int index = 0; index < handleList.Count; index++)
                {
                    // The card breadcrumb and index for handle.
                    int indexOfBoardNum = CardInitializer.Cards.handleList.IndexOf((uint)handleList[index]);

                    // If the card is not on the list
                    if (indexOfBoardNum == -1)
                    {
                        // The message lists every initialized handle and slot name, so the unknown
                        // handle can be compared against them.
                        ErrorLog.ReportStringPair("Dps8.ReorganizeHandleWithHWVersion", $"{handleList[index]}" + " doesn't" +
                        $" exist in the initialize cards. Refer to the initialize card list : " +
                        $"{ string.Join<uint>(",", CardInitializer.Cards.handleList) },and the card slot list : " +
                        $"{ string.Join(",", CardInitializer.Cards.slotNameList) }");
                        // The pin entry at this index is skipped too, which keeps both outputs
                        // aligned by position.
                        continue;
                    }

                    // Get the version of the card to a variable
                    int boardVersion = CardInitializer.Cards.intHardwareVersionList[indexOfBoardNum];

                    // Insert the variable to the dictionary table
                    if (!outHandleList.ContainsKey(boardVersion))
                    {
                        outHandleList.Add(boardVersion, new List<int>());
                        // Keys are added to both dictionaries together, so the indexers below
                        // never miss on either one.
                        outpinList.Add(boardVersion, new List<List<int>>());
                    }

                    // handle, pin
                    outHandleList[boardVersion].Add(handleList[index]);
                    // The inner pin list is stored by reference, so later changes to it are seen
                    // through the output.
                    outpinList[boardVersion].Add(pinList[index]);
                }
            }
            catch (SITEException)
            {
                // Rethrown unlogged so it reaches the caller unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // An ArgumentOutOfRangeException from a pinList shorter than handleList ends up
                // here and is only logged.
                ErrorLog.ReportStackTrace(ex);
            }
        }


        /// <summary>
        /// Applies the same grouping to pins and values but returns no handles, so callers must
        /// group handleList separately if they need them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GroupPairsByHardwareVersion(List<int> handleList, List<List<int>> pinList, List<List<int>> valueList,
            out Dictionary<int, List<List<int>>> outPinList, out Dictionary<int, List<List<int>>> outValueList)
        {
            // Initialize variables.
            outPinList = new Dictionary<int, List<List<int>>>();
            outValueList = new Dictionary<int, List<List<int>>>();

            try
            {
                for (int index = 0; index < handleList.Count; index++)
                {
                    int indexOfBoardNum = CardInitializer.Cards.handleList.IndexOf((uint)handleList[index]);

                    if (indexOfBoardNum == -1)
                    {
                        ErrorLog.ReportStringPair("Dps8.ReorganizeHandleWithHWVersion", $"{handleList[index]}" + " doesn't" +
                        $" exist in the initialize cards. Refer to the initialize card list : " +
                        $"{ string.Join<uint>(",", CardInitializer.Cards.handleList) },and the card slot list : " +
                        $"{ string.Join(",", CardInitializer.Cards.slotNameList) }");
                        // The value entry is skipped along with the pin entry.
                        continue;
                    }

                    int boardVersion = CardInitializer.Cards.intHardwareVersionList[indexOfBoardNum];

                    if (!outPinList.ContainsKey(boardVersion))
                    {
                        outPinList.Add(boardVersion, new List<List<int>>());
                        // As above, both outputs gain a key together.
                        outValueList.Add(boardVersion, new List<List<int>>());
                    }

                    outPinList[boardVersion].Add(pinList[index]);
                    outValueList[boardVersion].Add(valueList[index]);
                }
            }
            catch (SITEException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Here a valueList shorter than handleList ends the loop early, and only the
                // earlier entries are returned.
                ErrorLog.ReportStackTrace(ex);
            }
        }
    }
}
