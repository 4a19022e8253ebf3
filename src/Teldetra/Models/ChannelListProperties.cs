using System.Collections.Generic;

namespace Teldetra.Models
{
    /// <summary>
    /// The current selection of an API class: per selected card its handle and the channel
    /// numbers (AD5560 ports 0-7) to work on, filled by the Teldetra.ChannelParse parsers.
    /// </summary>
    public class ChannelListProperties<T>
    {
        public List<int> HandleList = new List<int>();
        public List<List<int>> ChannelNoList { get; set; } = new List<List<int>>();
        public int CardCount;
        public T ObjChannels { get; set; }
        /// <summary>The serial numbers of the selected cards that have one.</summary>
        public List<string> SerialNoList = new List<string>();
        public List<string> SlotNameList = new List<string>();
        /// <summary>[handle][channel number] -> the channel as the test program named it.</summary>
        public Dictionary<int, Dictionary<int, string>> DicHandleAndChannelNoLookupChannelNameTable = new Dictionary<int, Dictionary<int, string>>();
    }
}
