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
        public Guid GetPatientGUIDByID(int patientId)
        {
            return Database.Current.Patients[patientId].Guid;
        }
    }
}
