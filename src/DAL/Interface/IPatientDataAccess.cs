using System;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Reads patient records.
    /// </summary>
    public interface IPatientDataAccess
    {
        Guid GetPatientGUIDByID(int patientId);
    }
}
