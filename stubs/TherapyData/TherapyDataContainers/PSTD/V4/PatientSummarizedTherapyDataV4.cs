// Stand-in for the therapy data library: the summarized therapy data a summarization returns.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    /// <summary>Summarized therapy data as returned by a summarization.</summary>
    public class PatientSummarizedTherapyDataV4 : PatientSummarizedTherapyData
    {
    }
}
