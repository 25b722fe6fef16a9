/*
 * Declares storage of summarized therapy data by day. It saves and deletes a patient's summaries
 * and aggregates, marks suspect days, and loads a date range back together with the download spans
 * that range covers.
 */
using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.DAL.Interface.PatientTherapyData
{
    /// <summary>
    /// Reads and writes summarized therapy days, sessions and health statistics.
    /// </summary>
    public interface IPSTDDataAccess
    {
        void UpdateSuspectData(int? interactionId, int patientId, int companyId, List<DateTime> suspectData, PatientSummarizedTherapyData pstd);
        void DeletePSTDByPatient(int patientId);
        bool Save(int patientId, PatientSummarizedTherapyData pstd);
        bool Save(int patientId, PatientSummarizedTherapyData pstd, SortedList<DateTime, HealthStats> healthStats);
        bool InsertHealthStats(int patientId, SortedList<DateTime, HealthStats> healthStats);
        void DeleteAggregateDastaByPatient(int patientId);
        bool UpdateAggregateData(int patientId, SortedList<DateTime, SummarizedDay> summarizedDays);
        /// <summary>
        /// pstd and downloadRanges are passed by ref so that an implementation can fill or replace
        /// the caller's objects. The start-of-day hour and time zone offset travel with the span.
        /// </summary>
        bool LoadByDateRange(int patientId, DateTime start, DateTime end, int startOfDayHour, double tzOffset, ref PatientSummarizedTherapyData pstd, ref IList<DownloadDateRange> downloadRanges, bool flag);
        /// <summary>
        /// Returns its three results only through out parameters, including whether therapy days
        /// are used.
        /// </summary>
        void GetTherapyDayEndPoints(int patientId, DateTime downloadStart, DateTime downloadEnd, int additionalDays, out DateTime startDate, out DateTime endDate, out bool useTherapyDay);
        /// <summary>
        /// Besides the stats keyed by date, this returns a set of dates through datesNeedingRecalc.
        /// </summary>
        SortedList<DateTime, HealthStats> GetHealthStatsForDateRange(int patientId, DateTime start, DateTime end, out HashSet<DateTime> datesNeedingRecalc);
        DateTime GetLastDayOfUsage(int patientId);
    }
}
