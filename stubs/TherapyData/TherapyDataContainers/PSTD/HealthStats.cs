// Stand-in for the therapy data library: the base of the health statistics of a therapy day.
using System;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>Health statistics of one therapy day.</summary>
    public abstract class HealthStats
    {
        public DateTime Date { get; set; }

        public abstract float GetStatistic(HealthNotificationStatistics statistic);
    }
}
