// Stand-in for the therapy data library: the outcome of a summarization.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>Outcome of a summarization.</summary>
    public enum PTDSummarizationStatus
    {
        Success,
        FailedTimeout
    }
}
