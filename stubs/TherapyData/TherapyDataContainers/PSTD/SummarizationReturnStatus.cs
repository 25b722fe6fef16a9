// Stand-in for the therapy data library: what a summarization returns.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>Result of a summarization: status, summary and the therapy days of suspect sessions.</summary>
    public class SummarizationReturnStatus
    {
        public PTDSummarizationStatus Status { get; set; }

        public PatientSummarizedTherapyData PSTD { get; set; }

        public List<DateTime> SuspectData { get; set; } = new List<DateTime>();
    }
}
