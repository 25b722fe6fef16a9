// Stand-in for the therapy data library: the result of decoding a performance-check code.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>Result of decoding a performance-check code; Status says why it failed, or Success.</summary>
    public class PerformanceCheckCodeRawParseResult
    {
        public bool Successful { get; set; }

        public PerformanceCheckCodeRaw ParsedCode { get; set; }

        public string Status { get; set; }
    }
}
