// Stand-in for the therapy data library: the health statistics of a therapy day.
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    /// <summary>Health statistics of one therapy day, kept in a map; a missing statistic reads as 0.</summary>
    public class HealthStatsV3 : HealthStats
    {
        public Dictionary<HealthNotificationStatistics, float> Stats { get; set; } = new Dictionary<HealthNotificationStatistics, float>();

        public override float GetStatistic(HealthNotificationStatistics statistic)
        {
            float value;
            return Stats.TryGetValue(statistic, out value) ? value : 0f;
        }
    }
}
