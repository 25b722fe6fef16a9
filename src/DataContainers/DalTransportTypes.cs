namespace Encore.DataContainers
{
    /// <summary>
    /// Transport through which a device interaction reached the system.
    /// </summary>
    public enum DalTransportTypes
    {
        Unknown,
        SmartCard,
        Modem,
        Wireless,
        Manual
    }
}
