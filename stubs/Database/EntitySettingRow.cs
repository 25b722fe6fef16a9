// Stand-in for the SQL Server database: a row of the entity settings table.

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A setting value of a company (PatientId null) or of a patient (CompanyId null).
    /// </summary>
    public record EntitySettingRow(int? CompanyId, int? PatientId, string Name, string Value);
}
