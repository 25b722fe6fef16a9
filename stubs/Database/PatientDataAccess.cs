// Stand-in for the SQL Server database: reads patient rows of the in-memory tables.
using Encore.DAL.Interface;
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads patient rows of the in-memory tables.
    /// </summary>
    public class PatientDataAccess : IPatientDataAccess
    {
        /// <summary>
        /// The patient's GUID; Guid.Empty for an unknown patient.
        /// </summary>
        public Guid GetPatientGUIDByID(int patientId)
        {
            PatientRow patient;
            return Database.Current.Patients.TryGetValue(patientId, out patient) ? patient.Guid : Guid.Empty;
        }
    }
}
