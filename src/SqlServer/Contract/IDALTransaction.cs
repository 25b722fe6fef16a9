namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// A database transaction around several data access calls.
    /// </summary>
    public interface IDALTransaction
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        int SqlErrorCode { get; }
    }
}
