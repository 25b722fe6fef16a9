// Stand-in for the therapy data library: the error status of a raw session.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Error status of a raw smart card session; None for a valid one.</summary>
    public enum SessionErrorStatus
    {
        None,
        ChecksumMismatch,
        DuplicateTimestamp
    }
}
