// Stand-in for the SQL Server database: reads bulk-import entity rows of the in-memory tables.
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers;
using System.Linq;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads bulk-import entity rows of the in-memory tables.
    /// </summary>
    public class BulkImportDataAccess : IBulkImportDataAccess
    {
        /// <summary>
        /// The entity's Encore Anywhere (interaction) id; 0 when the entity is not stored.
        /// </summary>
        public int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId)
        {
            ImportEntityRow row = Database.Current.ImportEntities.FirstOrDefault(e => e.CompanyId == companyId && e.EntityType == entityType && e.EntityId == entityId);
            return row == null ? 0 : row.EncoreAnywhereId;
        }

        public bool IsImportComplianceInteractionComplete(int companyId, string entityId)
        {
            return Database.Current.ImportEntities.Any(e => e.CompanyId == companyId && e.EntityId == entityId && e.ComplianceInteractionComplete);
        }
    }
}
