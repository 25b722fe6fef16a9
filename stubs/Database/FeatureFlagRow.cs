// Stand-in for the SQL Server database: a row of the company feature flags table.

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Whether a company has a feature turned on.
    /// </summary>
    public record FeatureFlagRow(int CompanyId, string Name, bool Enabled);
}
