// Stand-in for the therapy data library: the compliance data block of a sleep device card.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks.AdvancedCompliance
{
    /// <summary>Compliance data block of a sleep device card; the format has no profile records.</summary>
    public class SleepDeviceCDB : CDBBase
    {
        public RawSessions ProfileSessions { get; set; } = new RawSessions();

        public RawSessions InvalidProfileSessions { get; set; } = new RawSessions();

        public RawSessions InvalidTrendSessions { get; set; } = new RawSessions();
    }
}
