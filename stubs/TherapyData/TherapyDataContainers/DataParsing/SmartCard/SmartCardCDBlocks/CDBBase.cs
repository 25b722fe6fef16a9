// Stand-in for the therapy data library: the base of smart card compliance data blocks.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks
{
    /// <summary>Compliance data block: every trend session (S line) of the card, valid or not.</summary>
    public abstract class CDBBase
    {
        public RawSessions TrendSessions { get; set; } = new RawSessions();

        public int InvalidSessionCount { get; set; }
    }
}
