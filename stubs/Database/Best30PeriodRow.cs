// Stand-in for the SQL Server database: a row of the best-30-day periods table.
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A patient's best 30-day compliance period within 90 days.
    /// </summary>
    public record Best30PeriodRow(DateTime Start, DateTime End, float CompliancePercent);
}
