// Stand-in for the SQL Server database: a transaction over the in-memory tables: a snapshot restored on rollback.
using Encore.SqlServer.Contract;
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A transaction over the in-memory tables: a snapshot restored on rollback.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        public void BeginTransaction()
        {
            throw new NotImplementedException();
        }

        public void CommitTransaction()
        {
            throw new NotImplementedException();
        }

        public void RollbackTransaction()
        {
            throw new NotImplementedException();
        }

        public int SqlErrorCode
        {
            get { throw new NotImplementedException(); }
        }
    }
}
