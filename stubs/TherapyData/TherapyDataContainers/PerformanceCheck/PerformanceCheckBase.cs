// Stand-in for the therapy data library: a parsed performance-check code.
namespace Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck
{
    /// <summary>A parsed performance-check code: sequence number and three measurement bytes.</summary>
    public class PerformanceCheckBase
    {
        public byte SequenceNumber { get; set; }

        public byte Measurement1 { get; set; }

        public byte Measurement2 { get; set; }

        public byte Measurement3 { get; set; }
    }
}
