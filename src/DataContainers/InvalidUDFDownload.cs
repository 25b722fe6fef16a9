/*
 * Holds one device log download that could not be fully imported: the patient and company, the
 * device identity and firmware, the raw log bytes, the failure reason, the session count and the
 * download time. Its fields match the parameters of InsertInvalidUDFDownload by name.
 */
using System;
using Zentevik.Obtedex.TherapyDataContainers.Exception;

namespace Encore.DataContainers
{
    /// <summary>
    /// A device log that could not be fully imported, kept for inspection.
    /// </summary>
    public class InvalidUDFDownload
    {
        public int InvalidUDFDownloadID { get; set; }
        public int PatientID { get; set; }
        public int CompanyID { get; set; }
        public int InteractionID { get; set; }
        public string ModelNumber { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceFirmwareVersion { get; set; }
        public string ModemEncoreID { get; set; }
        public byte[] LogData { get; set; }
        public UDFDownloadFailureReasons FailureReason { get; set; }
        public int UDFSessionCount { get; set; }
        public DateTime DownloadTime { get; set; }
    }
}
