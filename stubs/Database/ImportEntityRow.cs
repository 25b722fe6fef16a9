// Stand-in for the SQL Server database: a row of the bulk-import entities table.
using Encore.EDI.DataContainers;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// An entity brought in by a bulk import, and whether its compliance interaction is complete.
    /// </summary>
    public record ImportEntityRow(int CompanyId, EntityType EntityType, string EntityId, int EncoreAnywhereId, bool ComplianceInteractionComplete);
}
