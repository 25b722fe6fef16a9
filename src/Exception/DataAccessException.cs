namespace Encore.Exception
{
    /// <summary>
    /// Raised when stored data cannot be reached.
    /// </summary>
    public class DataAccessException : System.Exception
    {
        public DataAccessException(string message)
            : base(message)
        {
        }

        public DataAccessException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
