/*
 * Holds the figures recorded for one smart card download that did not fully succeed: raw records
 * dropped for bad checksums or duplicate time stamps, profile, trend, good and discarded session
 * counts, the card image, the device identity and the failure reason.
 */
using System;
using Zentevik.Obtedex.TherapyDataContainers.Exception;

namespace Encore.DataContainers
{
    /// <summary>
    /// Session counts of a smart card download that did not fully succeed.
    /// </summary>
    public class SmartCardDownloadStatistics
    {
        /// <summary>
        /// ID, CompanyID and DownloadTime are not among the parameters of
        /// InsertSmartCardDownloadStatistics. Every other field is.
        /// </summary>
        public int ID { get; set; }
        public int InteractionID { get; set; }
        public int PatientID { get; set; }
        public int CompanyID { get; set; }
        public string DeviceModelNumber { get; set; }
        public string DeviceSerialNumber { get; set; }
        public byte[] SmartCardImage { get; set; }
        public int DiscardedRawBadChecksumCount { get; set; }
        public int DiscardedRawDuplicateTimeStampCount { get; set; }
        public int ProfileSessionsCount { get; set; }
        public int TrendSessionsCount { get; set; }
        public int GoodTherapySessionsCount { get; set; }
        public int DiscardedTherapySessionsCount { get; set; }
        public InvalidSmartcardFormatException.SmartCardDownloadFailureReasons FailureReason { get; set; }
        public DateTime DownloadTime { get; set; }
    }
}
