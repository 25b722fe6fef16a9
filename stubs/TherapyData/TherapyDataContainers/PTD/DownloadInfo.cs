// Stand-in for the therapy data library: a converted download, ready to be stored.
using System;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>A converted download: therapy device data, questionnaires and diagnostics.</summary>
    public class DownloadInfo
    {
        public PatientTherapyDeviceData PTD { get; set; }

        public int PatientId { get; set; }

        public int InteractionId { get; set; }

        public Guid InteractionGuid { get; set; }

        public Guid CreatedByGuid { get; set; }

        public QuestionnairesData PatientQuestionnaires { get; set; } = new QuestionnairesData();

        public List<DeviceDiagnostic> DeviceDiagnostics { get; set; } = new List<DeviceDiagnostic>();
    }
}
