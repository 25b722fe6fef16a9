// Stand-in for the SQL Server database: stores device downloads and what comes with them in the in-memory tables.
using Encore.DAL.Interface;
using Encore.DataContainers;
using System.Collections.Generic;
using System.Linq;
using System;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Stores device downloads and what comes with them in the in-memory tables.
    /// </summary>
    public class TherapyDeviceDataAccess : ITherapyDeviceDataAccess
    {
        /// <summary>
        /// The patient's company; 0 for an unknown patient.
        /// </summary>
        public int GetCompanyIDWithPatientId(int patientId)
        {
            PatientRow patient;
            return Database.Current.Patients.TryGetValue(patientId, out patient) ? patient.CompanyId : 0;
        }

        public bool InsertEDITherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, out bool insertTimeOut, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats)
        {
            insertTimeOut = false;
            return InsertTherapyDeviceData(companyId, dl, pstd, rawTherapyData, dataType, healthStats);
        }

        /// <summary>
        /// Stores the download under its interaction, a new one when dl has no id and a new GUID when it has none (both are
        /// set on dl and dl.PTD): the raw row, the waveform channels, the summarized days and sessions and the health stats.
        /// False, storing nothing, for an unknown patient.
        /// </summary>
        public bool InsertTherapyDeviceData(int companyId, DownloadInfo dl, PatientSummarizedTherapyData pstd, byte[] rawTherapyData, StoredTherapyDataTypes dataType, SortedList<DateTime, HealthStats> healthStats)
        {
            Tables tables = Database.Current;
            if (!tables.Patients.ContainsKey(dl.PatientId))
            {
                return false;
            }
            PatientTherapyDeviceData ptd = dl.PTD;
            dl.InteractionId = dl.InteractionId > 0 ? dl.InteractionId : Database.NextId();
            dl.InteractionGuid = dl.InteractionGuid != Guid.Empty ? dl.InteractionGuid : Guid.NewGuid();
            ptd.DownloadInteractionID = dl.InteractionId;
            tables.Interactions[dl.InteractionId] = new InteractionRow(dl.InteractionId, dl.InteractionGuid, dl.PatientId, companyId, DateTime.UtcNow);
            tables.Downloads[dl.InteractionId] = new DownloadRow(dl.InteractionId, dl.PatientId, dataType, rawTherapyData,
                dataType == StoredTherapyDataTypes.plainTherapyData ? ptd : null, ptd.TransportSource, ptd.SerialNumber, ptd.ModelNumber,
                ptd.DeviceFirmwareVersion, ptd.ModemEncoreID, ptd.StartRange, ptd.EndRange, ptd.IsSuspectData, ptd.Sessions.Select(s => s.SessionID).ToArray());
            foreach (KeyValuePair<uint, List<Channel>> channels in ptd.ChannelSets)
            {
                tables.WaveformChannels.Add(new WaveformRow(dl.InteractionId, channels.Key, new List<Channel>(channels.Value)));
            }
            return new PSTDDataAccess().Save(dl.PatientId, pstd, healthStats);
        }

        /// <summary>
        /// The time of the latest stored device clear (a UserEventError with code 32788) of the serial; null when none.
        /// </summary>
        public DateTime? GetDeviceMessagesClearedBySerial(string serialNumber)
        {
            return Database.Current.DeviceDiagnostics
                .Where(d => d.SerialNumber == serialNumber && d.Category == Zentevik.Obtedex.TherapyDataContainers.DeviceDiagnosticCategory.UserEventError && d.Code == 32788)
                .Select(d => (DateTime?)d.Timestamp)
                .Max();
        }

        public bool InsertDeviceDiagnostics(DownloadInfo dl)
        {
            string serialNumber = dl.PTD == null ? null : dl.PTD.SerialNumber;
            Database.Current.DeviceDiagnostics.AddRange(dl.DeviceDiagnostics.Select(d => new DeviceDiagnosticRow(dl.InteractionId, dl.PatientId, serialNumber, d.Category, d.Code, d.Timestamp)));
            return true;
        }

        /// <summary>
        /// Stores a questionnaire interaction with the given GUID and returns its new id.
        /// </summary>
        public int InsertQuestionnairesInteraction(int companyId, int interactionType, int patientId, Guid interactionGuid, DateTime interactionTime)
        {
            int id = Database.NextId();
            Database.Current.Interactions[id] = new InteractionRow(id, interactionGuid, patientId, companyId, interactionTime);
            return id;
        }

        public void insertQuestionnaire(int patientId, QuestionnaireData questionnaire, int interactionId)
        {
            Database.Current.Questionnaires.Add(new QuestionnaireRow(interactionId, patientId, questionnaire));
        }

        public void InsertFosqScore(int patientId, int interactionId, double score)
        {
            Database.Current.QuestionnaireScores.Add(new QuestionnaireScoreRow(interactionId, patientId, QuestionnaireTypes.FOSQ, score));
        }

        public void InsertShortFosqScore(int patientId, int interactionId, double score)
        {
            Database.Current.QuestionnaireScores.Add(new QuestionnaireScoreRow(interactionId, patientId, QuestionnaireTypes.ShortFOSQ, score));
        }

        public void InsertEssScore(int patientId, int interactionId, int score)
        {
            Database.Current.QuestionnaireScores.Add(new QuestionnaireScoreRow(interactionId, patientId, QuestionnaireTypes.ESS, score));
        }

        public bool InsertSmartCardDownloadStatistics(int interactionId, int patientId, string deviceModelNumber, string deviceSerialNumber, byte[] smartCardImage, int discardedRawBadChecksumCount, int discardedRawDuplicateTimeStampCount, int profileSessionsCount, int trendSessionsCount, int goodTherapySessionsCount, int discardedTherapySessionsCount, InvalidSmartcardFormatException.SmartCardDownloadFailureReasons failureReason)
        {
            int id = Database.NextId();
            Database.Current.SmartCardStatistics[id] = new SmartCardDownloadStatistics
            {
                ID = id,
                InteractionID = interactionId,
                PatientID = patientId,
                CompanyID = GetCompanyIDWithPatientId(patientId),
                DeviceModelNumber = deviceModelNumber,
                DeviceSerialNumber = deviceSerialNumber,
                SmartCardImage = smartCardImage,
                DiscardedRawBadChecksumCount = discardedRawBadChecksumCount,
                DiscardedRawDuplicateTimeStampCount = discardedRawDuplicateTimeStampCount,
                ProfileSessionsCount = profileSessionsCount,
                TrendSessionsCount = trendSessionsCount,
                GoodTherapySessionsCount = goodTherapySessionsCount,
                DiscardedTherapySessionsCount = discardedTherapySessionsCount,
                FailureReason = failureReason,
                DownloadTime = DateTime.UtcNow
            };
            return true;
        }

        public bool InsertInvalidUDFDownload(int patientId, int interactionId, string modelNumber, string serialNumber, string deviceFirmwareVersion, byte[] logData, UDFDownloadFailureReasons failureReason, int udfSessionCount, ref int invalidUDFDownloadId, string modemEncoreId)
        {
            invalidUDFDownloadId = Database.NextId();
            Database.Current.InvalidUDFDownloads[invalidUDFDownloadId] = new InvalidUDFDownload
            {
                InvalidUDFDownloadID = invalidUDFDownloadId,
                PatientID = patientId,
                CompanyID = GetCompanyIDWithPatientId(patientId),
                InteractionID = interactionId,
                ModelNumber = modelNumber,
                SerialNumber = serialNumber,
                DeviceFirmwareVersion = deviceFirmwareVersion,
                ModemEncoreID = modemEncoreId,
                LogData = logData,
                FailureReason = failureReason,
                UDFSessionCount = udfSessionCount,
                DownloadTime = DateTime.UtcNow
            };
            return true;
        }

        public void InsertInvalidUDFReason(int invalidUDFDownloadId, UDFParserErrorType error)
        {
            Database.Current.InvalidUDFReasons.Add(new InvalidUDFReasonRow(invalidUDFDownloadId, error));
        }

        public bool InsertDeviceStatus(DeviceStatusDataContainer deviceStatus)
        {
            Database.Current.DeviceStatuses.Add(deviceStatus);
            return true;
        }

        public bool InsertBiLevelTrialExpiration(int patientId, DateTime biLevelExpiration)
        {
            Database.Current.BiLevelTrialExpirations[patientId] = biLevelExpiration;
            return true;
        }

        /// <summary>
        /// The stored smart card statistics of the company downloaded in [startDate, endDate]; a null filter means any.
        /// </summary>
        public IList<SmartCardDownloadStatistics> GetInvalidSmartCardsByCompany(int? companyId, DateTime? startDate, DateTime? endDate)
        {
            return Database.Current.SmartCardStatistics.Values
                .Where(s => (companyId == null || s.CompanyID == companyId) && (startDate == null || s.DownloadTime >= startDate) && (endDate == null || s.DownloadTime <= endDate))
                .OrderBy(s => s.ID)
                .ToList();
        }

        public SmartCardDownloadStatistics GetInvalidSmartCardsByID(int id)
        {
            SmartCardDownloadStatistics statistics;
            return Database.Current.SmartCardStatistics.TryGetValue(id, out statistics) ? statistics : null;
        }

        /// <summary>
        /// The stored invalid UDF downloads of the company downloaded in [startDate, endDate]; a null filter means any.
        /// </summary>
        public IList<InvalidUDFDownload> GetInvalidUDFDownloadsByCompany(int? companyId, DateTime? startDate, DateTime? endDate)
        {
            return Database.Current.InvalidUDFDownloads.Values
                .Where(u => (companyId == null || u.CompanyID == companyId) && (startDate == null || u.DownloadTime >= startDate) && (endDate == null || u.DownloadTime <= endDate))
                .OrderBy(u => u.InvalidUDFDownloadID)
                .ToList();
        }

        public InvalidUDFDownload GetInvalidUDFDownloadByID(int id)
        {
            InvalidUDFDownload download;
            return Database.Current.InvalidUDFDownloads.TryGetValue(id, out download) ? download : null;
        }

        public IList<UDFParserErrorType> GetInvalidUDFDownloadErrorsByID(int id)
        {
            return Database.Current.InvalidUDFReasons.Where(r => r.InvalidUDFDownloadId == id).Select(r => r.Error).ToList();
        }

        /// <summary>
        /// The patient's stored downloads with an interaction time in [startDate, endDate]; a null filter means any.
        /// </summary>
        public List<InteractionsSearchResult> GetTherapyDataInteractionsByPatient(int patientId, DateTime? startDate, DateTime? endDate)
        {
            Tables tables = Database.Current;
            return tables.Downloads.Values
                .Where(d => d.PatientId == patientId)
                .Select(d => new { Download = d, Interaction = tables.Interactions[d.InteractionId] })
                .Where(x => (startDate == null || x.Interaction.Time >= startDate) && (endDate == null || x.Interaction.Time <= endDate))
                .OrderBy(x => x.Download.InteractionId)
                .Select(x => new InteractionsSearchResult
                {
                    InteractionID = x.Download.InteractionId,
                    InteractionGUID = x.Interaction.Guid,
                    InteractionTime = x.Interaction.Time,
                    SerialNumber = x.Download.SerialNumber,
                    ModelNumber = x.Download.ModelNumber
                })
                .ToList();
        }

        public uint GetLatestPatientAppSessionIdBySerial(Guid patientGuid, string serialNumber)
        {
            PatientRow patient = Database.Current.Patients.Values.FirstOrDefault(p => p.Guid == patientGuid);
            return patient == null ? 0 : GetLatestPatientAppSessionIdBySerial(patient.Id, serialNumber);
        }

        /// <summary>
        /// The highest session id of the patient's latest stored download of that serial; 0 when none.
        /// </summary>
        public uint GetLatestPatientAppSessionIdBySerial(int patientId, string serialNumber)
        {
            DownloadRow latest = Database.Current.Downloads.Values
                .Where(d => d.PatientId == patientId && d.SerialNumber == serialNumber)
                .OrderBy(d => d.InteractionId)
                .LastOrDefault();
            return latest == null ? 0 : latest.SessionIds.DefaultIfEmpty(0u).Max();
        }

        public bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data)
        {
            return InsertDevicePerformanceCheckData(data, null);
        }

        /// <summary>
        /// Stores the performance check under a new interaction, whose id is set on data.
        /// </summary>
        public bool InsertDevicePerformanceCheckData(DevicePerformanceCheckInteractionData data, string userName)
        {
            Tables tables = Database.Current;
            data.InteractionID = Database.NextId();
            tables.Interactions[data.InteractionID] = new InteractionRow(data.InteractionID, Guid.NewGuid(), data.PatientID, data.InteractionCompanyID, data.InteractionTime);
            tables.PerformanceChecks[data.InteractionID] = new PerformanceCheckRow(data, userName);
            return true;
        }

        public DevicePerformanceCheckInteractionData GetDevicePerformanceCheckByInteractionID(int interactionId)
        {
            PerformanceCheckRow row;
            return Database.Current.PerformanceChecks.TryGetValue(interactionId, out row) ? row.Data : null;
        }

        /// <summary>
        /// The sequence number of the last code of the patient's latest stored performance check; null when none.
        /// </summary>
        public byte? GetLatestDevicePerformanceCheckSequenceNumberByPatientID(int patientId)
        {
            PerformanceCheckRow latest = Database.Current.PerformanceChecks.Values
                .Where(p => p.Data.PatientID == patientId && p.Data.PerformanceCodes != null && p.Data.PerformanceCodes.Count > 0)
                .OrderBy(p => p.Data.InteractionID)
                .LastOrDefault();
            return latest == null ? null : latest.Data.PerformanceCodes.Last().SequenceNumber;
        }
    }
}
