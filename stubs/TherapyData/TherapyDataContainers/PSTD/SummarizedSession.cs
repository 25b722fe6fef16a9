// Stand-in for the therapy data library: one summarized session.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>A summarized session.</summary>
    public class SummarizedSession
    {
        public SessionInformation Information { get; set; }

        public bool Suspect { get; set; }
    }
}
