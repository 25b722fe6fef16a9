// Stand-in for the therapy data library: the error of a smart card that cannot be read.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Thrown for a smart card that cannot be read, with the reason.</summary>
    public class InvalidSmartcardFormatException : System.Exception
    {
        /// <summary>Why a smart card download failed.</summary>
        public enum SmartCardDownloadFailureReasons
        {
            NULL,
            PartialDataCorrupted,
            AllDataCorrupted,
            AttemptedToLoadOldData,
            UndefinedParsingError
        }

        public InvalidSmartcardFormatException(string message, SmartCardDownloadFailureReasons reason)
            : base(message)
        {
            Reason = reason;
        }

        public SmartCardDownloadFailureReasons Reason { get; }
    }
}
