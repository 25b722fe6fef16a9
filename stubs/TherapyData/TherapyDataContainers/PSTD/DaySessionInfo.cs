// Stand-in for the therapy data library: a session as seen from a summarized day.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>A session that belongs to a summarized day.</summary>
    public class DaySessionInfo
    {
        public SessionInformation SessionInfo { get; set; }
    }
}
