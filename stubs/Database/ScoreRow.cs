// Stand-in for the SQL Server database: a row of the quick and usage scores table.

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A patient's latest quick and usage scores and who computed them.
    /// </summary>
    public record ScoreRow(int? ScorePercentCompliance, int? AverageDays, int? ScoreQuick, string UserName, int? CompanyId);
}
