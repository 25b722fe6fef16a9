// Stand-in for the SQL Server database: reads bulk-import entity rows of the in-memory tables.
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers;
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads bulk-import entity rows of the in-memory tables.
    /// </summary>
    public class BulkImportDataAccess : IBulkImportDataAccess
    {
        public int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId)
        {
            throw new NotImplementedException();
        }

        public bool IsImportComplianceInteractionComplete(int companyId, string entityId)
        {
            throw new NotImplementedException();
        }
    }
}
