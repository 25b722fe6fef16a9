// Stand-in for the therapy data library: summarized therapy data of a patient.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>Summarized days keyed by therapy day and summarized sessions keyed by session start.</summary>
    public class PatientSummarizedTherapyData
    {
        public SortedList<DateTime, SummarizedDay> SummarizedDays { get; set; } = new SortedList<DateTime, SummarizedDay>();

        public SortedList<DateTime, SummarizedSession> SummarizedSessions { get; set; } = new SortedList<DateTime, SummarizedSession>();

        public void RemoveSummarizedDay(DateTime day)
        {
            SummarizedDays.Remove(day);
        }

        public void RemoveSummarizedSession(DateTime sessionStartTime)
        {
            SummarizedSessions.Remove(sessionStartTime);
        }
    }
}
