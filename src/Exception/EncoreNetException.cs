using System;

namespace Encore.Exception
{
    /// <summary>
    /// Raised when business logic cannot complete, naming the type it came from.
    /// </summary>
    public class EncoreNetException : System.Exception
    {
        public EncoreNetException(string message)
            : base(message)
        {
        }

        public EncoreNetException(string message, System.Exception innerException, Type sourceType)
            : base(message, innerException)
        {
        }
    }
}
