namespace Encore.MediaController.Common
{
    /// <summary>
    /// Transports over which setConfig packets reach a device.
    /// </summary>
    public enum MCTransportTypes
    {
        PRS1WAN,
        Wireless,
        MLinkWireless
    }
}
