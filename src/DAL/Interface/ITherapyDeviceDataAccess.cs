/*
 * Declares the storage boundary for device downloads. It inserts summarized and raw therapy data
 * with their health stats, as well as diagnostics, device status, questionnaires and their scores,
 * and records of smart card and device log downloads that failed. It also reads those failed
 * downloads, the therapy interactions, the session ids and the performance checks back.
 */
using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.Interface
{
    /// <summary>
    /// Stores device downloads and everything that comes with them, and reads them back.
    /// </summary>
    public interface ITherapyDeviceDataAccess
    {
        int GetCompanyIDWithPatientId(int patientId);
        /// <summary>
        /// Unlike InsertTherapyDeviceData, this overload also reports a timeout through
        /// insertTimeOut. Both take the raw bytes with their stored type and the health stats keyed
        /// by date, alongside the summarized data.
        /// </summary>
        bool InsertEDITherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, out bool insertTimeOut, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats);
        bool InsertTherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats);
        DateTime? GetDeviceMessagesClearedBySerial(string serialNumber);
        bool InsertDeviceDiagnostics(DownloadInfo dl);
        int InsertQuestionnairesInteraction(int companyId, int interactionType, int patientId, Guid interactionGuid, DateTime interactionTime);
        void insertQuestionnaire(int patientId, QuestionnaireData questionnaire, int interactionId);
        /// <summary>
        /// The FOSQ and short FOSQ scores are doubles while the ESS score is an int. All three take
        /// an interaction id together with the patient id.
        /// </summary>
        void InsertFosqScore(int patientId, int interactionId, double score);
        void InsertShortFosqScore(int patientId, int interactionId, double score);
        void InsertEssScore(int patientId, int interactionId, int score);
        /// <summary>
        /// Records the counts of a download that did not fully succeed. The parameters match
        /// SmartCardDownloadStatistics fields by name, except for ID, CompanyID and DownloadTime,
        /// which are not passed in.
        /// </summary>
        bool InsertSmartCardDownloadStatistics(int interactionId, int patientId, string deviceModelNumber, string deviceSerialNumber, byte[] smartCardImage, int discardedRawBadChecksumCount, int discardedRawDuplicateTimeStampCount, int profileSessionsCount, int trendSessionsCount, int goodTherapySessionsCount, int discardedTherapySessionsCount, InvalidSmartcardFormatException.SmartCardDownloadFailureReasons failureReason);
        /// <summary>
        /// invalidUDFDownloadId is passed by ref so that an implementation can hand back the stored
        /// record's id, the same id InsertInvalidUDFReason takes.
        /// </summary>
        bool InsertInvalidUDFDownload(int patientId, int interactionId, string modelNumber, string serialNumber, string deviceFirmwareVersion, byte[] logData, UDFDownloadFailureReasons failureReason, int udfSessionCount, ref int invalidUDFDownloadId, string modemEncoreId);
        void InsertInvalidUDFReason(int invalidUDFDownloadId, UDFParserErrorType error);
        bool InsertDeviceStatus(DeviceStatusDataContainer deviceStatus);
        bool InsertBiLevelTrialExpiration(int patientId, DateTime biLevelExpiration);
        /// <summary>
        /// The company and both date filters are nullable. The GetInvalidUDFDownloadsByCompany
        /// method below takes the same filters.
        /// </summary>
        IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyId, DateTime? startDate, DateTime? endDate);
        SmartCardDownloadStatistics GetInvalidSmartCardsByID(int id);
        IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyId, DateTime? startDate, DateTime? endDate);
        InvalidUDFDownload GetInvalidUDFDownloadByID(int id);
        IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int id);
        List<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(int patientId, DateTime? startDate, DateTime? endDate);
        /// <summary>
        /// The two overloads find the same unsigned session id from a serial number, one by patient
        /// GUID and one by patient id.
        /// </summary>
        uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string serialNumber);
        uint GetLatestPatientAppSessionIdBySerial(int patientId, string serialNumber);
        bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data);
        /// <summary>
        /// Same as the overload above, with the name of the acting user added.
        /// </summary>
        bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data, string userName);
        DevicePerformanceCheckInteractionData GetDevicePerformanceCheckByInteractionID(int interactionId);
        byte? GetLatestDevicePerformanceCheckSequenceNumberByPatientID(int patientId);
    }
}
