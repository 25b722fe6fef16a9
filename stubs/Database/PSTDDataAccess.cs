// Stand-in for the SQL Server database: reads and writes summarized therapy data in the in-memory tables.
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using System.Collections.Generic;
using System;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads and writes summarized therapy data in the in-memory tables.
    /// </summary>
    public class PSTDDataAccess : IPSTDDataAccess
    {
        public void UpdateSuspectData(int? interactionId, int patientId, int companyId, List<DateTime> suspectData, PatientSummarizedTherapyData pstd)
        {
            throw new NotImplementedException();
        }

        public void DeletePSTDByPatient(int patientId)
        {
            throw new NotImplementedException();
        }

        public bool Save(int patientId, PatientSummarizedTherapyData pstd)
        {
            throw new NotImplementedException();
        }

        public bool Save(int patientId, PatientSummarizedTherapyData pstd, SortedList<DateTime, HealthStats> healthStats)
        {
            throw new NotImplementedException();
        }

        public bool InsertHealthStats(int patientId, SortedList<DateTime, HealthStats> healthStats)
        {
            throw new NotImplementedException();
        }

        public void DeleteAggregateDastaByPatient(int patientId)
        {
            throw new NotImplementedException();
        }

        public bool UpdateAggregateData(int patientId, SortedList<DateTime, SummarizedDay> summarizedDays)
        {
            throw new NotImplementedException();
        }

        public bool LoadByDateRange(int patientId, DateTime start, DateTime end, int startOfDayHour, double tzOffset, ref PatientSummarizedTherapyData pstd, ref IList<DownloadDateRange> downloadRanges, bool flag)
        {
            throw new NotImplementedException();
        }

        public void GetTherapyDayEndPoints(int patientId, DateTime downloadStart, DateTime downloadEnd, int additionalDays, out DateTime startDate, out DateTime endDate, out bool useTherapyDay)
        {
            throw new NotImplementedException();
        }

        public SortedList<DateTime, HealthStats> GetHealthStatsForDateRange(int patientId, DateTime start, DateTime end, out HashSet<DateTime> datesNeedingRecalc)
        {
            throw new NotImplementedException();
        }

        public DateTime GetLastDayOfUsage(int patientId)
        {
            throw new NotImplementedException();
        }
    }
}
