// Stand-in for the therapy data library: the result of parsing a performance-check code.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>Result of parsing a performance-check code.</summary>
    public class PerformanceCheckCodeParseResult
    {
        public bool Successful { get; set; }

        public PerformanceCheckBase ParsedCode { get; set; }
    }
}
