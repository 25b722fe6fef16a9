// Stand-in for the therapy data library: the compliance data block of a ventilator card.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.VentilatorCDB
{
    /// <summary>Compliance data block of a ventilator card; the format has no profile records.</summary>
    public class VentilatorCDB : CDBBase
    {
        public RawSessions ProfileSessions { get; set; } = new RawSessions();

        public RawSessions InvalidProfileSessions { get; set; } = new RawSessions();

        public RawSessions InvalidTrendSessions { get; set; } = new RawSessions();
    }
}
