// Stand-in for the SQL Server database: reads and writes per-patient therapy figures in the in-memory tables.
using Encore.DAL.Interface;
using Encore.DataContainers;
using Encore.Utilities;
using System.Collections.Generic;
using System.Linq;
using System;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads and writes per-patient therapy figures. A usage date is the start (in UTC) of a stored session with mask-on
    /// seconds; "with usage" compliance dates are those of sessions whose stored therapy day has health stats with mask-on seconds.
    /// </summary>
    public class PatientTherapyDataDataAccess : IPatientTherapyDataDataAccess
    {
        /// <summary>
        /// Clears the suspect marks of the patient's days, sessions and downloads inside the UTC span [start, end].
        /// </summary>
        public void ResetSuspectsByDateRange(int patientId, DateTime start, DateTime end)
        {
            PatientRow patient = Database.Current.Patients[patientId];
            DateTime localStart = start.ToLocalTime(patient.TimeZoneOffset);
            DateTime localEnd = end.ToLocalTime(patient.TimeZoneOffset);
            DateTime firstDay = Utility.GetTherapyDay(patient.StartOfDayHour, localStart);
            DateTime lastDay = Utility.GetTherapyDay(patient.StartOfDayHour, localEnd);
            ClearSuspects(patientId, day => day >= firstDay && day <= lastDay, time => time >= localStart && time <= localEnd,
                download => download.StartRange <= localEnd && download.EndRange >= localStart);
        }

        public void ResetSuspects(int patientId)
        {
            ClearSuspects(patientId, day => true, time => true, download => true);
        }

        /// <summary>
        /// Stores the VIC 90 code under a new interaction, whose id and GUID are set on data.
        /// </summary>
        public void InsertComplianceVIC90Data(ComplianceVIC90InteractionData data)
        {
            Tables tables = Database.Current;
            data.InteractionID = Database.NextId();
            data.InteractionGUID = Guid.NewGuid();
            tables.Interactions[data.InteractionID] = new InteractionRow(data.InteractionID, data.InteractionGUID, data.PatientID, tables.Patients[data.PatientID].CompanyId, data.InteractionTime);
            tables.ComplianceVIC90[data.InteractionID] = data;
        }

        /// <summary>
        /// The patient's last stored therapy day; null when none.
        /// </summary>
        public DateTime? GetLastComplianceDate(int patientId)
        {
            return Database.Current.SummarizedDays.Keys.Where(k => k.PatientId == patientId).Select(k => (DateTime?)k.Day).Max();
        }

        public void UpdateBest30DayPeriod(int patientId, DateTime start, DateTime end, float compliancePercent)
        {
            Database.Current.Best30Periods[patientId] = new Best30PeriodRow(start, end, compliancePercent);
        }

        public void GetPatientTherapyDataEndPoints(int patientId, out DateTime? firstComplianceDateWithUsage, out DateTime? lastComplianceDateWithUsage, out DateTime? firstUsageDate, out DateTime? lastUsageDate)
        {
            Tables tables = Database.Current;
            PatientRow patient = tables.Patients[patientId];
            List<DateTime> usage = UsageStarts(patientId);
            List<DateTime> complianceWithUsage = usage
                .Where(start =>
                {
                    HealthStats stats;
                    (int, DateTime) day = (patientId, Utility.GetTherapyDay(patient.StartOfDayHour, start));
                    return tables.SummarizedDays.ContainsKey(day) && tables.HealthStats.TryGetValue(day, out stats) && stats.GetStatistic(HealthNotificationStatistics.MaskOnDuration) > 0;
                })
                .ToList();
            firstComplianceDateWithUsage = complianceWithUsage.Select(t => (DateTime?)t.ToUTCTime(patient.TimeZoneOffset)).Min();
            lastComplianceDateWithUsage = complianceWithUsage.Select(t => (DateTime?)t.ToUTCTime(patient.TimeZoneOffset)).Max();
            firstUsageDate = usage.Select(t => (DateTime?)t.ToUTCTime(patient.TimeZoneOffset)).Min();
            lastUsageDate = usage.Select(t => (DateTime?)t.ToUTCTime(patient.TimeZoneOffset)).Max();
        }

        public void UpdateQuickAndUsageScores(int patientId, int? scorePercentCompliance, int? averageDays, int? scoreQuick, string userName, int? companyId)
        {
            Database.Current.Scores[patientId] = new ScoreRow(scorePercentCompliance, averageDays, scoreQuick, userName, companyId);
        }

        public DateTime? GetFirstUsageDateByPatient(int patientId)
        {
            double tzOffset = Database.Current.Patients[patientId].TimeZoneOffset;
            return UsageStarts(patientId).Select(t => (DateTime?)t.ToUTCTime(tzOffset)).Min();
        }

        private static List<DateTime> UsageStarts(int patientId)
        {
            return Database.Current.SummarizedSessions
                .Where(s => s.Key.PatientId == patientId && s.Value.Information.MaskOnSeconds > 0)
                .Select(s => s.Key.Start)
                .ToList();
        }

        private static void ClearSuspects(int patientId, Func<DateTime, bool> dayInRange, Func<DateTime, bool> sessionStartInRange, Func<DownloadRow, bool> downloadInRange)
        {
            Tables tables = Database.Current;
            foreach (KeyValuePair<(int PatientId, DateTime Day), SummarizedDay> day in tables.SummarizedDays.Where(d => d.Key.PatientId == patientId && d.Value.Suspect && dayInRange(d.Key.Day)).ToList())
            {
                tables.SummarizedDays[day.Key] = new SummarizedDay { Day = day.Value.Day, IntersectingSessions = day.Value.IntersectingSessions, Suspect = false };
            }
            foreach (KeyValuePair<(int PatientId, DateTime Start), SummarizedSession> session in tables.SummarizedSessions.Where(s => s.Key.PatientId == patientId && s.Value.Suspect && sessionStartInRange(s.Key.Start)).ToList())
            {
                tables.SummarizedSessions[session.Key] = new SummarizedSession { Information = session.Value.Information, Suspect = false };
            }
            foreach (DownloadRow download in tables.Downloads.Values.Where(d => d.PatientId == patientId && d.IsSuspect && downloadInRange(d)).ToList())
            {
                tables.Downloads[download.InteractionId] = download with { IsSuspect = false };
            }
        }
    }
}
