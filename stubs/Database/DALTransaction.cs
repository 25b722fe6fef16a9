// Stand-in for the SQL Server database: a transaction over the in-memory tables: a snapshot restored on rollback.
using Encore.SqlServer.Contract;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A transaction over the in-memory tables: a snapshot restored on rollback.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        public void BeginTransaction()
        {
            Database.Snapshot = Database.Current.Copy();
        }

        public void CommitTransaction()
        {
            Database.Snapshot = null;
        }

        /// <summary>
        /// Restores the snapshot; without an open transaction (never begun, or already committed) nothing changes.
        /// Ids handed out since the snapshot are not handed out again.
        /// </summary>
        public void RollbackTransaction()
        {
            if (Database.Snapshot != null)
            {
                Database.Snapshot.LastId = Database.Current.LastId;
                Database.Current = Database.Snapshot;
                Database.Snapshot = null;
            }
        }

        public int SqlErrorCode
        {
            get { return 0; }
        }
    }
}
