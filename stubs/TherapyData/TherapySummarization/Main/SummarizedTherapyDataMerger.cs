// Stand-in for the therapy data library: health statistics of summarized therapy days.
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

namespace Zentevik.Obtedex.TherapySummarization.Main
{
    /// <summary>Builds the health statistics of summarized days and checks the 90-day compliance range.</summary>
    public static class SummarizedTherapyDataMerger
    {
        public static SortedList<DateTime, HealthStats> GetHealthStatsFromPSTD(PatientSummarizedTherapyData pstd)
        {
            SortedList<DateTime, HealthStats> healthStats = new SortedList<DateTime, HealthStats>();
            IncorporateHealthStatsFromSummarizedDays(healthStats, pstd.SummarizedDays);
            return healthStats;
        }

        public static void IncorporateHealthStatsFromSummarizedDays(SortedList<DateTime, HealthStats> healthStats, SortedList<DateTime, SummarizedDay> summarizedDays)
        {
            foreach (SummarizedDay day in summarizedDays.Values)
            {
                healthStats[day.Day] = GetHealthStatsForDay(day);
            }
        }

        public static HealthStats GetHealthStatsForDay(SummarizedDay day)
        {
            float maskOnSeconds = day.IntersectingSessions.Values.Sum(s => s.SessionInfo.MaskOnSeconds);
            float blowerSeconds = day.IntersectingSessions.Values.Sum(s => s.SessionInfo.BlowerSeconds);
            HealthStatsV3 stats = new HealthStatsV3 { Date = day.Day };
            stats.Stats[HealthNotificationStatistics.MaskOnDuration] = maskOnSeconds;
            stats.Stats[HealthNotificationStatistics.ConnectTimeDurationInSeconds] = maskOnSeconds;
            stats.Stats[HealthNotificationStatistics.BlowerOnDurationInSeconds] = blowerSeconds;
            stats.Stats[HealthNotificationStatistics.MaskOnBlowerSessionDuration] = blowerSeconds;
            return stats;
        }

        public static bool IsCMSComplianceRangeComplete(DateTime? complianceStart, DateTime? lastComplianceDate)
        {
            return complianceStart.HasValue && lastComplianceDate.HasValue && lastComplianceDate.Value >= complianceStart.Value.AddDays(89);
        }
    }
}
