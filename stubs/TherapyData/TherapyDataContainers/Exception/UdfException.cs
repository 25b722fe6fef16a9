// Stand-in for the therapy data library: the error of a UDF log that cannot be decoded.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Thrown when a UDF log cannot be decoded.</summary>
    public class UdfException : System.Exception
    {
        public UdfException(string message)
            : base(message)
        {
        }
    }
}
