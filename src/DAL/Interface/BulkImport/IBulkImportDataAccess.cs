using Encore.EDI.DataContainers;

namespace Encore.DAL.Interface.BulkImport
{
    /// <summary>
    /// Reads the state of bulk-imported entities.
    /// </summary>
    public interface IBulkImportDataAccess
    {
        int GetImportEntityEncoreAnywhereID(int companyId, EntityType entityType, string entityId);
        bool IsImportComplianceInteractionComplete(int companyId, string entityId);
    }
}
