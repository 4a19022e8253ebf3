/*
 * Turns a channel list, a slot list or a serial number into a ChannelListProperties selection over
 * the initialized cards. Each parser reduces its input to 0-based global channel numbers, where
 * card index times maxChannel plus port gives the number. It hands them to ChannelSelection.Fill,
 * which regroups them per card into handles, ports, slot names and serial numbers. Every failure
 * goes through ChannelSelection.Fail, which empties the selection, sets errMsg and, unless told
 * not to, reports through ErrorLog. The mixed parser also fills the merger tables, and it needs
 * Fill to have set HandleList first.
 */
using System.Collections.Generic;
using System.Linq;
using Ins.Models;
using Teldetra.Models;
using Utilities;

namespace Teldetra.ChannelParse
{
    /// <summary>
    /// Channel lists name the channels 1-48 over the initialized cards in order, eight to a card:
    /// "1", "1,2", "1:4", "1,5:7,8:13,15". The mixed form also takes merged channels, a master and
    /// the channels after it joined by '+': "1+2" is a 2-way gang, "5+6+7+8" a 4-way gang; the
    /// master stands for its gang in the selection.
    /// </summary>
    public static class Channel<T>
    {
        public static bool ParseSingleChannels(string channelList, InitializedCardCollection cards, ref ChannelListProperties<T> props, ref string errMsg)
        {
            // SplitAndExpand returns null when a range does not parse, as in "1:x". The whole text
            // then becomes one name, which TryChannel rejects. A null list becomes "", one empty
            // name, which also fails. A reversed range such as "4:1" expands to nothing and adds
            // no channels.
            List<string> names = (channelList ?? "").SplitAndExpand(':', ',') ?? new List<string> { channelList };
            return ChannelSelection.Select(names, cards, ref props, ref errMsg);
        }

        public static bool ParseSingleAndMergerMixChannels(string channelList, InitializedCardCollection cards, MergerChannelProperties merger, ref ChannelListProperties<T> props, ref string errMsg)
        {
            List<string> names = new List<string>();
            List<List<int>> gangs = new List<List<int>>();
            // Splitting on ',' first keeps a gang such as "5+6+7+8" whole. A range inside a gang
            // part, as in "1:2+3", is not expanded and fails in TryChannel.
            foreach (string part in (channelList ?? "").Split(','))
            {
                if (!part.Contains('+'))
                {
                    // A range that does not expand, such as "3:x", is kept as one name so that the
                    // later Select reports it.
                    names.AddRange(part.Contains(':') ? part.ExpandRange(':') ?? new List<string> { part } : new List<string> { part });
                    continue;
                }
                List<int> gang = new List<int>();
                foreach (string name in part.Split('+'))
                {
                    int channel;
                    // A bad member name fails the whole list at once. Fail has already emptied
                    // props and set errMsg.
                    if (!ChannelSelection.TryChannel(name, cards, out channel, ref props, ref errMsg)) return false;
                    gang.Add(channel);
                }
                // Subtracting each member's index gives one value for consecutive channels:
                // 4,5,6,7 becomes 4,4,4,4. A gap does not: 5,6,8,9 becomes 5,5,6,6.
                bool consecutive = gang.Select((channel, i) => channel - i).Distinct().Count() == 1;
                // With maxChannel 8, the gang "8+9" is 0-based 7 and 8. 7/8 is 0 and 8/8 is 1, so
                // it spans two cards and is rejected.
                if ((gang.Count != 2 && gang.Count != 4) || !consecutive || gang[0] / cards.maxChannel != gang.Last() / cards.maxChannel)
                {
                    return ChannelSelection.Fail(string.Format("Merged channels '{0}' must be 2 or 4 consecutive channels of one card.", part), ref props, ref errMsg);
                }
                gangs.Add(gang);
                // Only the master's 1-based name joins the selection, so "5+6+7+8" adds just "5".
                names.Add((gang[0] + 1).ToString());
            }
            // Select goes through Fill and replaces HandleList. The merger lists below are indexed
            // by HandleList position, so they must be built after this call.
            if (!ChannelSelection.Select(names, cards, ref props, ref errMsg)) return false;

            List<int> handles = props.HandleList;
            // One empty inner list per selected card, in the same order as HandleList.
            merger.Merge2MasterChannelList = handles.Select(h => new List<int>()).ToList();
            merger.Merge2SlaveChannelList = handles.Select(h => new List<int>()).ToList();
            merger.Merge4MasterChannelList = handles.Select(h => new List<int>()).ToList();
            merger.Merge4SlaveChannelList = handles.Select(h => new List<int>()).ToList();
            foreach (List<int> gang in gangs)
            {
                bool two = gang.Count == 2;
                int card = gang[0] / cards.maxChannel;
                // The master's channel was added to names, so its card's handle is in HandleList
                // and IndexOf finds it.
                int position = handles.IndexOf((int)cards.handleList[card]);
                // With maxChannel 8, gang 12,13 gives ports 4 and 5. Port 4 is the master and [5]
                // is the slave list.
                List<int> ports = gang.Select(channel => channel % cards.maxChannel).ToList();
                List<int> slaves = ports.Skip(1).ToList();
                (two ? merger.Merge2MasterChannelList : merger.Merge4MasterChannelList)[position].Add(ports[0]);
                (two ? merger.Merge2SlaveChannelList : merger.Merge4SlaveChannelList)[position].AddRange(slaves);

                // The key is the slot name and the master's port, for example "1.5:4". A gang
                // listed twice has already added its ports to the per-card lists above, but it
                // stops here for the name tables.
                string master = cards.slotNameList[card] + ":" + ports[0];
                List<string> masterTable = two ? merger.Merger2MasterChannel : merger.Merger4MasterChannel;
                if (masterTable.Contains(master)) continue;
                masterTable.Add(master);
                (two ? merger.Merger2MasterPins : merger.Merger4MasterPins).Add((gang[0] + 1).ToString());
                (two ? merger.Merger2SlaveChannel : merger.Merger4SlaveChannel).AddRange(slaves.Select(port => cards.slotNameList[card] + ":" + port));
                (two ? merger.Merger2Slavevalue : merger.Merger4Slavevalue).AddRange(slaves);
            }
            return true;
        }
    }

    /// <summary>
    /// Slot lists name initialized cards by slot: "1.5" or "1.5,1.6". Every channel of a named
    /// card is selected.
    /// </summary>
    public static class SlotParse<T>
    {
        public static bool ParseSlot(string slotNameList, InitializedCardCollection cards, ref ChannelListProperties<T> props, ref string errMsg)
        {
            List<int> channels = new List<int>();
            foreach (string slot in (slotNameList ?? "").Split(',').Select(s => s.Trim()))
            {
                // Names are trimmed, so "1.5, 1.6" works. An empty name fails without a lookup.
                int card = slot == "" ? -1 : cards.slotNameList.IndexOf(slot);
                if (card == -1)
                {
                    return ChannelSelection.Fail(string.Format(Resources.ErrorMessages.NotExist(), "Card in slot '" + slot + "'"), ref props, ref errMsg);
                }
                // A slot named twice adds the same channels twice. Fill's Distinct drops the
                // repeats.
                channels.AddRange(ChannelSelection.WholeCard(card, cards));
            }
            return ChannelSelection.Fill(channels, cards, ref props);
        }
    }

    /// <summary>
    /// Selects every channel of the one card that holds this serial number.
    /// </summary>
    public static class SerialNoParse<T>
    {
        public static bool ParseSN(string serialNo, InitializedCardCollection cards, ref ChannelListProperties<T> props, ref string errMsg, bool reportNotFound)
        {
            string wanted = (serialNo ?? "").Trim();
            // An empty serial is rejected before the lookup, because Fill treats "" as a card
            // without a serial number, and such a card could otherwise be matched.
            int card = wanted == "" ? -1 : cards.serialNoList.IndexOf(wanted);
            if (card == -1)
            {
                // With reportNotFound false, the selection is still emptied and errMsg set, but
                // nothing goes to ErrorLog.
                return ChannelSelection.Fail(string.Format(Resources.ErrorMessages.NotExist(), "Card with serial number '" + wanted + "'"), ref props, ref errMsg, reportNotFound);
            }
            return ChannelSelection.Fill(ChannelSelection.WholeCard(card, cards), cards, ref props);
        }
    }

    internal static class ChannelSelection
    {
        /// <summary>
        /// Selects the named channels; any name that is not a channel of the initialized cards
        /// fails the whole list.
        /// </summary>
        internal static bool Select<T>(List<string> names, InitializedCardCollection cards, ref ChannelListProperties<T> props, ref string errMsg)
        {
            List<int> channels = new List<int>();
            foreach (string name in names)
            {
                int channel;
                if (!TryChannel(name, cards, out channel, ref props, ref errMsg)) return false;
                channels.Add(channel);
            }
            return Fill(channels, cards, ref props);
        }

        /// <summary>
        /// Reads a channel name (1-based) as a 0-based channel over all cards.
        /// </summary>
        internal static bool TryChannel<T>(string name, InitializedCardCollection cards, out int channel, ref ChannelListProperties<T> props, ref string errMsg)
        {
            // With cardCout 6 and maxChannel 8 the range is 1-48. "48" becomes channel 47, and
            // "49" or "0" fails.
            int count = cards.cardCout * cards.maxChannel;
            if (int.TryParse((name ?? "").Trim(), out channel) && channel >= 1 && channel <= count)
            {
                channel--;
                return true;
            }
            return Fail(string.Format(Resources.ErrorMessages.OutOfRange(), name, "", "channel", 1, "", count, ""), ref props, ref errMsg);
        }

        internal static IEnumerable<int> WholeCard(int card, InitializedCardCollection cards)
        {
            // With maxChannel 8, card 2 covers global channels 16 to 23.
            return Enumerable.Range(card * cards.maxChannel, cards.maxChannel);
        }

        /// <summary>
        /// Replaces the selection with these 0-based channels, grouped by card in card order.
        /// </summary>
        internal static bool Fill<T>(IEnumerable<int> channels, InitializedCardCollection cards, ref ChannelListProperties<T> props)
        {
            // A null props gets a new instance. Every list is then replaced, so nothing from an
            // earlier selection survives.
            props = props ?? new ChannelListProperties<T>();
            props.HandleList = new List<int>();
            props.ChannelNoList = new List<List<int>>();
            props.SlotNameList = new List<string>();
            props.SerialNoList = new List<string>();
            props.DicHandleAndChannelNoLookupChannelNameTable = new Dictionary<int, Dictionary<int, string>>();
            // Channels 9,1,9,2 with maxChannel 8 become 1,2,9, grouped as card 0 with ports 1 and
            // 2 and card 1 with port 1.
            foreach (IGrouping<int, int> card in channels.Distinct().OrderBy(c => c).GroupBy(c => c / cards.maxChannel))
            {
                int handle = (int)cards.handleList[card.Key];
                props.HandleList.Add(handle);
                props.ChannelNoList.Add(card.Select(c => c % cards.maxChannel).ToList());
                props.SlotNameList.Add(cards.slotNameList[card.Key]);
                // Cards without a serial number add nothing here, so SerialNoList can be shorter
                // than HandleList and is not index-aligned with it.
                if (cards.serialNoList[card.Key] != "") props.SerialNoList.Add(cards.serialNoList[card.Key]);
                // Maps each port to its 1-based global name. For example, port 1 on card 1 with
                // maxChannel 8 maps to "10".
                props.DicHandleAndChannelNoLookupChannelNameTable[handle] = card.ToDictionary(c => c % cards.maxChannel, c => (c + 1).ToString());
            }
            props.CardCount = props.HandleList.Count;
            return true;
        }

        /// <summary>
        /// Reports the error, if asked, and leaves an empty selection, so that nothing acts on the
        /// channels of an earlier list.
        /// </summary>
        internal static bool Fail<T>(string message, ref ChannelListProperties<T> props, ref string errMsg, bool report = true)
        {
            // The sequence is empty, so Fill never reads cards, and null is acceptable here.
            Fill(Enumerable.Empty<int>(), null, ref props);
            errMsg = message;
            // The message is reported under the fixed source "Dps8.ChannelParse", through the code
            // of ReportStringPair.
            if (report) Diagnostics.ErrorLog.ReportStringPair("Dps8.ChannelParse", message);
            return false;
        }
    }
}
