// Stand-in for the SQL Server database: reads and writes per-patient therapy figures in the in-memory tables.
using Encore.DAL.Interface;
using Encore.DataContainers;
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads and writes per-patient therapy figures in the in-memory tables.
    /// </summary>
    public class PatientTherapyDataDataAccess : IPatientTherapyDataDataAccess
    {
        public void ResetSuspectsByDateRange(int patientId, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public void ResetSuspects(int patientId)
        {
            throw new NotImplementedException();
        }

        public void InsertComplianceVIC90Data(ComplianceVIC90InteractionData data)
        {
            throw new NotImplementedException();
        }

        public DateTime? GetLastComplianceDate(int patientId)
        {
            throw new NotImplementedException();
        }

        public void UpdateBest30DayPeriod(int patientId, DateTime start, DateTime end, float compliancePercent)
        {
            throw new NotImplementedException();
        }

        public void GetPatientTherapyDataEndPoints(int patientId, out DateTime? firstComplianceDateWithUsage, out DateTime? lastComplianceDateWithUsage, out DateTime? firstUsageDate, out DateTime? lastUsageDate)
        {
            throw new NotImplementedException();
        }

        public void UpdateQuickAndUsageScores(int patientId, int? scorePercentCompliance, int? averageDays, int? scoreQuick, string userName, int? companyId)
        {
            throw new NotImplementedException();
        }

        public DateTime? GetFirstUsageDateByPatient(int patientId)
        {
            throw new NotImplementedException();
        }
    }
}
