using Encore.DI;

namespace Encore.DeviceManagement.Contract
{
    /// <summary>
    /// Creates device management objects by their interface, through the names DIContext knows without the leading I.
    /// </summary>
    public static class DeviceManagementFactory
    {
        public static T GetObject<T>()
        {
            return (T)DIContext.GetObject(typeof(T).Name.Substring(1));
        }
    }
}
