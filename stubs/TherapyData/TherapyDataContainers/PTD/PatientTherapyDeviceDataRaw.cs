// Stand-in for the therapy data library: a stored download as read back from the store.
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>A stored download: raw bytes (or the PTD itself for plain data) and device facts.</summary>
    public class PatientTherapyDeviceDataRaw
    {
        public StoredTherapyDataTypes StoredTherapyDataType { get; set; }

        public PatientTherapyDeviceData PTD { get; set; }

        public bool DownloadIsSuspect { get; set; }

        public byte[] RawTherapyData { get; set; }

        public int InteractionID { get; set; }

        public TransportTypes TransportType { get; set; }

        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public string DeviceFirmwareVersion { get; set; }

        public string ModemEncoreID { get; set; }
    }
}
