// Stand-in for the SQL Server database: reads and writes summarized therapy data in the in-memory tables.
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using Encore.Utilities;
using System.Collections.Generic;
using System.Linq;
using System;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads and writes summarized therapy data in the in-memory tables; days are local therapy days.
    /// </summary>
    public class PSTDDataAccess : IPSTDDataAccess
    {
        /// <summary>
        /// Marks the patient's stored days in suspectData, and the sessions of those days, suspect.
        /// </summary>
        public void UpdateSuspectData(int? interactionId, int patientId, int companyId, List<DateTime> suspectData, PatientSummarizedTherapyData pstd)
        {
            Tables tables = Database.Current;
            foreach (DateTime date in suspectData)
            {
                SummarizedDay day;
                if (tables.SummarizedDays.TryGetValue((patientId, date), out day))
                {
                    tables.SummarizedDays[(patientId, date)] = new SummarizedDay { Day = day.Day, IntersectingSessions = day.IntersectingSessions, Suspect = true };
                    foreach (DaySessionInfo info in day.IntersectingSessions.Values)
                    {
                        SummarizedSession session;
                        if (tables.SummarizedSessions.TryGetValue((patientId, info.SessionInfo.StartTime), out session))
                        {
                            tables.SummarizedSessions[(patientId, info.SessionInfo.StartTime)] = new SummarizedSession { Information = session.Information, Suspect = true };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the patient's summarized days, sessions and their health stats.
        /// </summary>
        public void DeletePSTDByPatient(int patientId)
        {
            Tables tables = Database.Current;
            tables.SummarizedDays = tables.SummarizedDays.Where(d => d.Key.PatientId != patientId).ToDictionary(d => d.Key, d => d.Value);
            tables.SummarizedSessions = tables.SummarizedSessions.Where(s => s.Key.PatientId != patientId).ToDictionary(s => s.Key, s => s.Value);
            tables.HealthStats = tables.HealthStats.Where(h => h.Key.PatientId != patientId).ToDictionary(h => h.Key, h => h.Value);
        }

        /// <summary>
        /// Stores the days and sessions, replacing stored ones with the same keys.
        /// </summary>
        public bool Save(int patientId, PatientSummarizedTherapyData pstd)
        {
            Tables tables = Database.Current;
            foreach (KeyValuePair<DateTime, SummarizedDay> day in pstd.SummarizedDays)
            {
                tables.SummarizedDays[(patientId, day.Key)] = day.Value;
            }
            foreach (KeyValuePair<DateTime, SummarizedSession> session in pstd.SummarizedSessions)
            {
                tables.SummarizedSessions[(patientId, session.Key)] = session.Value;
            }
            return true;
        }

        public bool Save(int patientId, PatientSummarizedTherapyData pstd, SortedList<DateTime, HealthStats> healthStats)
        {
            return Save(patientId, pstd) && InsertHealthStats(patientId, healthStats);
        }

        public bool InsertHealthStats(int patientId, SortedList<DateTime, HealthStats> healthStats)
        {
            foreach (KeyValuePair<DateTime, HealthStats> stats in healthStats)
            {
                Database.Current.HealthStats[(patientId, stats.Key)] = stats.Value;
            }
            return true;
        }

        public void DeleteAggregateDastaByPatient(int patientId)
        {
            Tables tables = Database.Current;
            tables.AggregateData = tables.AggregateData.Where(d => d.Key.PatientId != patientId).ToDictionary(d => d.Key, d => d.Value);
        }

        public bool UpdateAggregateData(int patientId, SortedList<DateTime, SummarizedDay> summarizedDays)
        {
            foreach (KeyValuePair<DateTime, SummarizedDay> day in summarizedDays)
            {
                Database.Current.AggregateData[(patientId, day.Key)] = day.Value;
            }
            return true;
        }

        /// <summary>
        /// pstd: the stored days in [start, end] and the stored sessions of those days; downloadRanges: the UTC session range
        /// of each download whose local session range meets [start + start-of-day hour, end + 1 day + start-of-day hour). flag is unused.
        /// </summary>
        public bool LoadByDateRange(int patientId, DateTime start, DateTime end, int startOfDayHour, double tzOffset, ref PatientSummarizedTherapyData pstd, ref IList<DownloadDateRange> downloadRanges, bool flag)
        {
            Tables tables = Database.Current;
            pstd = new PatientSummarizedTherapyDataV4();
            foreach (KeyValuePair<(int PatientId, DateTime Day), SummarizedDay> day in tables.SummarizedDays.Where(d => d.Key.PatientId == patientId && d.Key.Day >= start && d.Key.Day <= end))
            {
                pstd.SummarizedDays.Add(day.Key.Day, day.Value);
                foreach (DaySessionInfo info in day.Value.IntersectingSessions.Values)
                {
                    SummarizedSession session;
                    if (tables.SummarizedSessions.TryGetValue((patientId, info.SessionInfo.StartTime), out session))
                    {
                        pstd.SummarizedSessions[info.SessionInfo.StartTime] = session;
                    }
                }
            }
            downloadRanges = PTDDataAccess.DownloadsMeeting(patientId, start.AddHours(startOfDayHour), end.AddDays(1).AddHours(startOfDayHour))
                .Select(d => PTDDataAccess.ToUtcRange(d, tzOffset))
                .ToList();
            return true;
        }

        /// <summary>
        /// The therapy days of downloadStart − additionalDays and of downloadEnd (local session times).
        /// </summary>
        public void GetTherapyDayEndPoints(int patientId, DateTime downloadStart, DateTime downloadEnd, int additionalDays, out DateTime startDate, out DateTime endDate, out bool useTherapyDay)
        {
            int startOfDayHour = Database.Current.Patients[patientId].StartOfDayHour;
            startDate = Utility.GetTherapyDay(startOfDayHour, downloadStart.AddDays(-additionalDays));
            endDate = Utility.GetTherapyDay(startOfDayHour, downloadEnd);
            useTherapyDay = true;
        }

        /// <summary>
        /// The stored health stats of the days in [start, end]; the stored days in that range without health stats need recalculation.
        /// </summary>
        public SortedList<DateTime, HealthStats> GetHealthStatsForDateRange(int patientId, DateTime start, DateTime end, out HashSet<DateTime> datesNeedingRecalc)
        {
            Tables tables = Database.Current;
            SortedList<DateTime, HealthStats> healthStats = new SortedList<DateTime, HealthStats>();
            foreach (KeyValuePair<(int PatientId, DateTime Day), HealthStats> stats in tables.HealthStats.Where(h => h.Key.PatientId == patientId && h.Key.Day >= start && h.Key.Day <= end))
            {
                healthStats.Add(stats.Key.Day, stats.Value);
            }
            datesNeedingRecalc = new HashSet<DateTime>(tables.SummarizedDays.Keys
                .Where(k => k.PatientId == patientId && k.Day >= start && k.Day <= end && !healthStats.ContainsKey(k.Day))
                .Select(k => k.Day));
            return healthStats;
        }

        /// <summary>
        /// The latest day whose stored health stats have mask-on seconds; MinValue when none.
        /// </summary>
        public DateTime GetLastDayOfUsage(int patientId)
        {
            return Database.Current.HealthStats
                .Where(h => h.Key.PatientId == patientId && h.Value.GetStatistic(HealthNotificationStatistics.MaskOnDuration) > 0)
                .Select(h => h.Key.Day)
                .DefaultIfEmpty(DateTime.MinValue)
                .Max();
        }
    }
}
