/*
 * Declares data access for a patient's derived therapy figures. This covers clearing suspect marks
 * over a span or for all data, storing VIC 90 codes, and recording the best 30-day period and the
 * score values. It also reads the last compliance date, the first usage date and the four usage
 * end points as nullable out values.
 */
using System;
using Encore.DataContainers;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Reads and writes the per-patient therapy figures: scores, suspects, compliance periods and VIC 90 codes.
    /// </summary>
    public interface IPatientTherapyDataDataAccess
    {
        void ResetSuspectsByDateRange(int patientId, DateTime start, DateTime end);
        void ResetSuspects(int patientId);
        void InsertComplianceVIC90Data(ComplianceVIC90InteractionData data);
        DateTime? GetLastComplianceDate(int patientId);
        void UpdateBest30DayPeriod(int patientId, DateTime start, DateTime end, float compliancePercent);
        void GetPatientTherapyDataEndPoints(int patientId, out DateTime? firstComplianceDateWithUsage, out DateTime? lastComplianceDateWithUsage, out DateTime? firstUsageDate, out DateTime? lastUsageDate);
        void UpdateQuickAndUsageScores(int patientId, int? scorePercentCompliance, int? averageDays, int? scoreQuick, string userName, int? companyId);
        DateTime? GetFirstUsageDateByPatient(int patientId);
    }
}
