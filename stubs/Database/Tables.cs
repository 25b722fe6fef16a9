// Stand-in for the SQL Server database: its tables, as lists and maps of rows held in memory.
using System;
using System.Collections.Generic;
using System.Reflection;
using Encore.DAL.Publisher.Events;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.DeviceManagement.Contract;
using Encore.PatientDeviceMessage.Contract;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// The tables of the database, one field each. Rows are replaced, never changed in place.
    /// </summary>
    public class Tables
    {
        public int LastId;

        // Written by the host: other parts of the enterprise system own these rows.
        public Dictionary<int, PatientRow> Patients = new Dictionary<int, PatientRow>();
        public Dictionary<string, User> Users = new Dictionary<string, User>();
        public List<FeatureFlagRow> FeatureFlags = new List<FeatureFlagRow>();
        public List<EntitySettingRow> EntitySettings = new List<EntitySettingRow>();
        public Dictionary<int, DeviceFeatureInfo> DeviceFeatures = new Dictionary<int, DeviceFeatureInfo>();
        public Dictionary<int, MessageInteraction> MessageInteractions = new Dictionary<int, MessageInteraction>();
        public List<ImportEntityRow> ImportEntities = new List<ImportEntityRow>();

        // Written by the services of the library.
        public List<NotificationRow> Notifications = new List<NotificationRow>();
        public List<TherapyDataReceivedEvent> PublishedEvents = new List<TherapyDataReceivedEvent>();
        public Dictionary<int, DeviceRxData> CurrentPrescriptions = new Dictionary<int, DeviceRxData>();

        // Written by the data access classes of this folder.
        public Dictionary<int, InteractionRow> Interactions = new Dictionary<int, InteractionRow>();
        public Dictionary<int, DownloadRow> Downloads = new Dictionary<int, DownloadRow>();
        public List<WaveformRow> WaveformChannels = new List<WaveformRow>();
        public Dictionary<(int PatientId, DateTime Day), SummarizedDay> SummarizedDays = new Dictionary<(int PatientId, DateTime Day), SummarizedDay>();
        public Dictionary<(int PatientId, DateTime Start), SummarizedSession> SummarizedSessions = new Dictionary<(int PatientId, DateTime Start), SummarizedSession>();
        public Dictionary<(int PatientId, DateTime Day), HealthStats> HealthStats = new Dictionary<(int PatientId, DateTime Day), HealthStats>();
        public Dictionary<(int PatientId, DateTime Day), SummarizedDay> AggregateData = new Dictionary<(int PatientId, DateTime Day), SummarizedDay>();
        public List<DeviceDiagnosticRow> DeviceDiagnostics = new List<DeviceDiagnosticRow>();
        public List<QuestionnaireRow> Questionnaires = new List<QuestionnaireRow>();
        public List<QuestionnaireScoreRow> QuestionnaireScores = new List<QuestionnaireScoreRow>();
        public Dictionary<int, SmartCardDownloadStatistics> SmartCardStatistics = new Dictionary<int, SmartCardDownloadStatistics>();
        public Dictionary<int, InvalidUDFDownload> InvalidUDFDownloads = new Dictionary<int, InvalidUDFDownload>();
        public List<InvalidUDFReasonRow> InvalidUDFReasons = new List<InvalidUDFReasonRow>();
        public List<DeviceStatusDataContainer> DeviceStatuses = new List<DeviceStatusDataContainer>();
        public Dictionary<int, DateTime> BiLevelTrialExpirations = new Dictionary<int, DateTime>();
        public Dictionary<int, PerformanceCheckRow> PerformanceChecks = new Dictionary<int, PerformanceCheckRow>();
        public Dictionary<int, ComplianceVIC90InteractionData> ComplianceVIC90 = new Dictionary<int, ComplianceVIC90InteractionData>();
        public Dictionary<int, Best30PeriodRow> Best30Periods = new Dictionary<int, Best30PeriodRow>();
        public Dictionary<int, ScoreRow> Scores = new Dictionary<int, ScoreRow>();

        /// <summary>
        /// A copy whose tables are new collections holding the same rows.
        /// </summary>
        public Tables Copy()
        {
            Tables copy = (Tables)MemberwiseClone();
            foreach (FieldInfo field in typeof(Tables).GetFields())
            {
                if (field.FieldType.IsGenericType)
                {
                    field.SetValue(copy, Activator.CreateInstance(field.FieldType, field.GetValue(this)));
                }
            }
            return copy;
        }
    }
}
