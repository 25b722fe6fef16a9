namespace Encore.DataContainers.RDAS
{
    /// <summary>
    /// A live session with a device that answers remote setConfig requests.
    /// </summary>
    public class RTPCapableDeviceSessionInfo
    {
    }
}
