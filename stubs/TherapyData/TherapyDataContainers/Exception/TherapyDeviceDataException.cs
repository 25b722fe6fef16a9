// Stand-in for the therapy data library: the error of a download that cannot be converted.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Thrown when a parsed download cannot be converted to therapy device data.</summary>
    public class TherapyDeviceDataException : System.Exception
    {
        public TherapyDeviceDataException(string message)
            : base(message)
        {
        }
    }
}
