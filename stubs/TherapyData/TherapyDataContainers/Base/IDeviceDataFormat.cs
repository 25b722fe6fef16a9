// Stand-in for the therapy data library: the common type of parsed device downloads.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>A parsed device download (smart card, UDF log or compliance XML).</summary>
    public interface IDeviceDataFormat
    {
    }
}
