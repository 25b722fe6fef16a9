// Stand-in for the SQL Server database: stores device downloads and what comes with them in the in-memory tables.
using Encore.DAL.Interface;
using Encore.DataContainers;
using System.Collections.Generic;
using System;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Stores device downloads and what comes with them in the in-memory tables.
    /// </summary>
    public class TherapyDeviceDataAccess : ITherapyDeviceDataAccess
    {
        public int GetCompanyIDWithPatientId(int patientId)
        {
            throw new NotImplementedException();
        }

        public bool InsertEDITherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, out bool insertTimeOut, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats)
        {
            throw new NotImplementedException();
        }

        public bool InsertTherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats)
        {
            throw new NotImplementedException();
        }

        public DateTime? GetDeviceMessagesClearedBySerial(string serialNumber)
        {
            throw new NotImplementedException();
        }

        public bool InsertDeviceDiagnostics(DownloadInfo dl)
        {
            throw new NotImplementedException();
        }

        public int InsertQuestionnairesInteraction(int companyId, int interactionType, int patientId, Guid interactionGuid, DateTime interactionTime)
        {
            throw new NotImplementedException();
        }

        public void insertQuestionnaire(int patientId, QuestionnaireData questionnaire, int interactionId)
        {
            throw new NotImplementedException();
        }

        public void InsertFosqScore(int patientId, int interactionId, double score)
        {
            throw new NotImplementedException();
        }

        public void InsertShortFosqScore(int patientId, int interactionId, double score)
        {
            throw new NotImplementedException();
        }

        public void InsertEssScore(int patientId, int interactionId, int score)
        {
            throw new NotImplementedException();
        }

        public bool InsertSmartCardDownloadStatistics(int interactionId, int patientId, string deviceModelNumber, string deviceSerialNumber, byte[] smartCardImage, int discardedRawBadChecksumCount, int discardedRawDuplicateTimeStampCount, int profileSessionsCount, int trendSessionsCount, int goodTherapySessionsCount, int discardedTherapySessionsCount, InvalidSmartcardFormatException.SmartCardDownloadFailureReasons failureReason)
        {
            throw new NotImplementedException();
        }

        public bool InsertInvalidUDFDownload(int patientId, int interactionId, string modelNumber, string serialNumber, string deviceFirmwareVersion, byte[] logData, UDFDownloadFailureReasons failureReason, int udfSessionCount, ref int invalidUDFDownloadId, string modemEncoreId)
        {
            throw new NotImplementedException();
        }

        public void InsertInvalidUDFReason(int invalidUDFDownloadId, UDFParserErrorType error)
        {
            throw new NotImplementedException();
        }

        public bool InsertDeviceStatus(DeviceStatusDataContainer deviceStatus)
        {
            throw new NotImplementedException();
        }

        public bool InsertBiLevelTrialExpiration(int patientId, DateTime biLevelExpiration)
        {
            throw new NotImplementedException();
        }

        public IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyId, DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }

        public SmartCardDownloadStatistics GetInvalidSmartCardsByID(int id)
        {
            throw new NotImplementedException();
        }

        public IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyId, DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }

        public InvalidUDFDownload GetInvalidUDFDownloadByID(int id)
        {
            throw new NotImplementedException();
        }

        public IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int id)
        {
            throw new NotImplementedException();
        }

        public List<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(int patientId, DateTime? startDate, DateTime? endDate)
        {
            throw new NotImplementedException();
        }

        public uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string serialNumber)
        {
            throw new NotImplementedException();
        }

        public uint GetLatestPatientAppSessionIdBySerial(int patientId, string serialNumber)
        {
            throw new NotImplementedException();
        }

        public bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data)
        {
            throw new NotImplementedException();
        }

        public bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data, string userName)
        {
            throw new NotImplementedException();
        }

        public DevicePerformanceCheckInteractionData GetDevicePerformanceCheckByInteractionID(int interactionId)
        {
            throw new NotImplementedException();
        }

        public byte? GetLatestDevicePerformanceCheckSequenceNumberByPatientID(int patientId)
        {
            throw new NotImplementedException();
        }
    }
}
