namespace Ins.Models
{
    /// <summary>
    /// One discovered card as the register tool reports it.
    /// </summary>
    public class CardInitialInfo
    {
        public int FpgaVersion { get; set; }
        public string Mode { get; set; }
        public string SlotName { get; set; }
        public int Handle { get; set; }
        public int BusId { get; set; }
        public string SerialNo { get; set; }
    }
}
