// Stand-in for the therapy data library: the therapy device data of one download.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>Sessions, waveform channels and device facts of one download.</summary>
    public class PatientTherapyDeviceData
    {
        public TherapySessions Sessions { get; set; } = new TherapySessions();

        public DateTime StartRange { get; set; }

        public DateTime EndRange { get; set; }

        public TransportTypes TransportSource { get; set; }

        public bool IsDuplicateData { get; set; }

        public bool IsSuspectData { get; set; }

        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public string ModemEncoreID { get; set; }

        public int DownloadInteractionID { get; set; }

        public InteractionTypes InteractionType { get; set; }

        public IDictionary<uint, List<Channel>> ChannelSets { get; set; } = new Dictionary<uint, List<Channel>>();
    }
}
