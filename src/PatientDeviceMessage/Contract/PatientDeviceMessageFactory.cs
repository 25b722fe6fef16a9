using Encore.DI;

namespace Encore.PatientDeviceMessage.Contract
{
    /// <summary>
    /// Creates patient message objects by their interface, through the names DIContext knows without the leading I.
    /// </summary>
    public static class PatientDeviceMessageFactory
    {
        public static T GetObject<T>()
        {
            return (T)DIContext.GetObject(typeof(T).Name.Substring(1));
        }
    }
}
