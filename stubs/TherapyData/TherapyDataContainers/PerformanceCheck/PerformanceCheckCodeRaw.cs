// Stand-in for the therapy data library: a decoded performance-check code before parsing.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>A decoded performance-check code: the code text and its sequence number.</summary>
    public class PerformanceCheckCodeRaw
    {
        public string RawCode { get; set; }

        public byte SequenceNumber { get; set; }
    }
}
