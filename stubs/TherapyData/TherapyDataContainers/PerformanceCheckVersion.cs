// Stand-in for the therapy data library: the performance-check code versions.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Version of a list of performance-check codes.</summary>
    public enum PerformanceCheckVersion
    {
        UNKNOWN,
        V1_0
    }
}
