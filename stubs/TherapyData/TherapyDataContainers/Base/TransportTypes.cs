// Stand-in for the therapy data library: the transports of a download.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>How a download reached the system.</summary>
    public enum TransportTypes
    {
        Unknown,
        PRS1WAN,
        WirelessMSIR,
        WirelessMLink,
        SmartCard,
        Modem,
        Inclinc,
        Manual
    }
}
