// Stand-in for the therapy data library: the categories of device diagnostics.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Category of a device diagnostic.</summary>
    public enum DeviceDiagnosticCategory
    {
        NvramError,
        UserEventError
    }
}
