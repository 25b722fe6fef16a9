// Stand-in for the therapy data library: one summarized therapy day.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>A therapy day with its sessions, keyed 1, 2, ... in start order.</summary>
    public class SummarizedDay
    {
        public DateTime Day { get; set; }

        public Dictionary<uint, DaySessionInfo> IntersectingSessions { get; set; } = new Dictionary<uint, DaySessionInfo>();

        public bool Suspect { get; set; }
    }
}
