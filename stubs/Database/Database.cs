// Stand-in for the SQL Server database: the one in-process store that every data access object shares.

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Holds the current tables; a transaction swaps in a snapshot on rollback.
    /// </summary>
    public static class Database
    {
        private static Tables current = new Tables();

        public static Tables Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>
        /// The tables as they were when the open transaction began; null when none is open.
        /// </summary>
        public static Tables Snapshot { get; set; }

        /// <summary>
        /// Empties every table; for the tests.
        /// </summary>
        public static void Reset()
        {
            current = new Tables();
            Snapshot = null;
        }

        public static int NextId()
        {
            return ++current.LastId;
        }
    }
}
