using System.Collections.Generic;

namespace Ins.Models
{
    /// <summary>
    /// The merge (gang) configuration that the mixed channel parse records. The Merge?...List
    /// members hold, per card of the latest selection, the master and slave channel numbers; the
    /// Merger?... tables collect every configured gang as "slot:channel" until DPSSafety clears
    /// them. A 2-way gang master takes the next channel as slave, a 4-way one the next three.
    /// </summary>
    public class MergerChannelProperties
    {
        public List<List<int>> Merge2MasterChannelList = new List<List<int>>();
        public List<List<int>> Merge2SlaveChannelList = new List<List<int>>();
        public List<List<int>> Merge4MasterChannelList = new List<List<int>>();
        public List<List<int>> Merge4SlaveChannelList = new List<List<int>>();

        public List<string> Merger2MasterChannel = new List<string>();
        /// <summary>The channel names, as the test program wrote them, of the 2-way masters.</summary>
        public List<string> Merger2MasterPins = new List<string>();
        public List<string> Merger2SlaveChannel = new List<string>();
        /// <summary>The channel numbers of the 2-way slaves.</summary>
        public List<int> Merger2Slavevalue = new List<int>();

        public List<string> Merger4MasterChannel = new List<string>();
        public List<string> Merger4MasterPins = new List<string>();
        public List<string> Merger4SlaveChannel = new List<string>();
        public List<int> Merger4Slavevalue = new List<int>();
    }
}
