// Stand-in for the therapy data library: the compliance data block of a simple compliance card.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.SimpleComplianceCDB
{
    /// <summary>Compliance data block of a simple compliance card.</summary>
    public class SimpleComplianceEventCDB : CDBBase
    {
        public RawSessions InvalidSessions { get; set; } = new RawSessions();
    }
}
