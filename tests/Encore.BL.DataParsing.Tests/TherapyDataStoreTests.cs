/*
 * Checks DataStore.InsertTherapyDeviceData, which stores a converted download together with its
 * summaries, compliance score, questionnaires, notifications and a published event, and undoes all
 * of it if a later step fails. Downloads are built by parsing a smart card image and converting it
 * with TherapyDataConversion, and the Insert helper fixes the remaining arguments. The other tests
 * rebuild summaries from stored downloads with the recalculation methods. They also read stored
 * downloads back by interaction, patient, date range and time span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Storing converted downloads, recalculating them, and reading them back.
    /// </summary>
    public class TherapyDataStoreTests
    {
        /// <summary>
        /// Every download holds the same two sessions on consecutive nights, and any extra lines,
        /// such as questionnaires, are appended after them. PatientId is set after conversion so
        /// the store can attach the download to the test patient.
        /// </summary>
        private static DownloadInfo Download(params string[] extraLines)
        {
            List<string> lines = new List<string> { "SC0 SN1001 M500 SleepDevice", Host.CardSession("2024-03-01T22:00", 25200, 25500), Host.CardSession("2024-03-02T23:30", 21600, 21900) };
            lines.AddRange(extraLines);
            DownloadInfo dl = TherapyDataConversion.ConvertIDeviceDataFormatToTherapyDeviceData(TherapyDataParsing.ParseSmartCardData(Host.Ascii(lines.ToArray())));
            dl.PatientId = Host.PatientId;
            return dl;
        }

        /// <summary>
        /// Stores the download as plain therapy data for the test company and ignores the out flag.
        /// </summary>
        private static bool Insert(DownloadInfo dl)
        {
            bool reset;
            return DataStore.InsertTherapyDeviceData(Host.CompanyId, dl, true, true, null, StoredTherapyDataTypes.plainTherapyData, out reset);
        }

        [Fact]
        public void InsertTherapyDeviceData_StoresSummariesScoresQuestionnairesAndNotifies()
        {
            Tables tables = Host.Start();
            // Four questionnaires are added, and the FollowUp one gets no score.
            DownloadInfo dl = Download("Q FOSQ 2024-03-05 3,4,2", "Q ShortFOSQ 2024-03-05 1,2", "Q ESS 2024-03-05 1,2,0,3", "Q FollowUp 2024-03-05 1");

            Assert.True(Insert(dl));

            // One health-stats row is stored for each of the two session days.
            Assert.Equal(2, tables.HealthStats.Count);
            Assert.Equal(new ScoreRow(100, 2, null, Host.UserName, Host.CompanyId), tables.Scores[Host.PatientId]);
            Assert.Equal(4, tables.Questionnaires.Count);
            // FOSQ and ShortFOSQ scores are means: 3, 4 and 2 give 3.0, and 1 and 2 give 1.5. ESS
            // is a sum: 1+2+0+3 gives 6.0. FollowUp has no entry.
            Assert.Equal(new[] { (QuestionnaireTypes.FOSQ, 3.0), (QuestionnaireTypes.ShortFOSQ, 1.5), (QuestionnaireTypes.ESS, 6.0) }, tables.QuestionnaireScores.Select(s => (s.Type, s.Score)));
            NotificationRow received = Assert.Single(tables.Notifications, n => n.Type == NotificationType.DataReceived);
            // The DataReceived notification spans from the first summarized day to the last.
            Assert.Equal(new DateTime(2024, 3, 1), received.FirstDate);
            Assert.Equal(new DateTime(2024, 3, 2), received.LastDate);
            Assert.Single(tables.Notifications, n => n.Type == NotificationType.FosqModified);
            Assert.Single(tables.Notifications, n => n.Type == NotificationType.ShortFosqModified);
            // One event is published per insert, carrying both the interaction GUID and the
            // patient GUID.
            Assert.Equal(dl.InteractionGuid, Assert.Single(tables.PublishedEvents).InteractionGuid);
            Assert.Equal(Host.PatientGuid, tables.PublishedEvents[0].PatientGuid);
        }

        [Fact]
        public void InsertTherapyDeviceData_SameDataAgain_RaisesNoSecondNotification()
        {
            Tables tables = Host.Start();
            Insert(Download());

            // A second insert of identical data still succeeds and publishes again, but adds no
            // DataReceived notification. The result is one notification and two events.
            Assert.True(Insert(Download()));

            Assert.Single(tables.Notifications, n => n.Type == NotificationType.DataReceived);
            Assert.Equal(2, tables.PublishedEvents.Count);
        }

        [Fact]
        public void InsertTherapyDeviceData_FailureAfterTheDownloadIsStored_RollsEverythingBack()
        {
            Tables tables = Host.Start();
            // The scores are calculated after the download is stored; an unreadable setting makes them throw.
            tables.EntitySettings.Add(new EntitySettingRow(null, Host.PatientId, "MinimumUsageHours", "four"));

            // Insert returns false rather than throwing, and nothing from the partial insert is
            // left behind.
            Assert.False(Insert(Download()));

            Assert.Empty(Database.Current.Interactions);
            Assert.Empty(Database.Current.Downloads);
            Assert.Empty(Database.Current.SummarizedDays);
            Assert.Empty(Database.Current.HealthStats);
        }

        [Fact]
        public void Recalculate_RebuildsSummariesFromStoredDownloads()
        {
            Host.Start();
            // Two imports give two stored downloads. Clearing the derived rows afterwards leaves
            // only the downloads to rebuild from.
            Host.Import(Host.Card(new DateTime(2024, 3, 1), 25200));
            Host.Import(Host.Ascii("SC0 SN1001 M500 SleepDevice", Host.CardSession("2024-03-03T01:00", 21600, 21600)));
            Database.Current.HealthStats.Clear();
            Database.Current.SummarizedDays.Clear();
            RecalculationErrorStatus status;

            // The null is cast to int? to choose this overload. The call rebuilds one health-stats
            // row per day.
            Assert.True(DataStore.RecalculateTherapyDataByPatient(Host.PatientId, RecalculationTypes.Manual, (int?)null, out status));
            Assert.Equal(RecalculationErrorStatus.None, status);
            Assert.Equal(2, Database.Current.HealthStats.Count);

            Database.Current.HealthStats.Clear();
            // With a thirty-day TimeSpan the same two rows come back.
            Assert.True(DataStore.RecalculateTherapyDataByPatient(Host.PatientId, RecalculationTypes.Manual, TimeSpan.FromDays(30), out status));
            Assert.Equal(RecalculationErrorStatus.None, status);
            Assert.Equal(2, Database.Current.HealthStats.Count);

            // Aggregate recalculation produces two aggregate rows here, and the day range query
            // still finds both days.
            Assert.True(DataStore.RecalculateAggregateDataByPatient(Host.PatientId, out status));
            Assert.Equal(RecalculationErrorStatus.None, status);
            Assert.Equal(2, Database.Current.AggregateData.Count);
            Assert.Equal(2, SummarizedTherapyDataRetriever.GetHealthStatsForDateRange(Host.PatientId, new DateTime(2024, 3, 1), new DateTime(2024, 3, 2)).Count);
        }

        [Fact]
        public void Recalculate_PatientWithoutData_GivesNoDataToRecalculate()
        {
            Host.Start();
            RecalculationErrorStatus status;

            // The call returns true even when there is nothing to do. The outcome is carried in
            // the status, so callers must check the status rather than the return value.
            Assert.True(DataStore.RecalculateTherapyDataByPatient(Host.PatientId, RecalculationTypes.Manual, TimeSpan.FromDays(30), out status));

            Assert.Equal(RecalculationErrorStatus.NoDataToRecalculate, status);
        }

        [Fact]
        public void StoredDownloads_ReadBackByInteractionPatientAndSpan()
        {
            Tables tables = Host.Start();
            // A single import yields one interaction and one stored download.
            int interactionId = Host.Import(Host.Card(new DateTime(2024, 3, 1), 25200, 21600));

            Assert.Equal(Host.CompanyId, DataStore.GetCompanyIDWithPatientId(Host.PatientId));
            Assert.Equal(interactionId, Assert.Single(DataStore.GetTherapyDataInteractionsByPatient(Host.PatientId, null, null)).InteractionID);
            PatientTherapyDeviceDataRaw raw;
            Assert.True(DataStore.GetRawTherapyDataForInteractionID(interactionId, out raw));
            Assert.Equal(StoredTherapyDataTypes.smartCardCDB, raw.StoredTherapyDataType);
            // The raw download is kept as a smart card CDB and parses back into its two sessions.
            Assert.Equal(2, DataStore.ProcessPatientTherapyDeviceDataRaw(raw).Sessions.Count);
            IList<PatientTherapyDeviceData> ptds;
            Assert.True(DataStore.GetPTDsForPatientID(Host.PatientId, out ptds));
            Assert.Single(ptds);
            // A range that covers only the second day still returns the whole download, while a
            // range in a later month returns none.
            Assert.True(DataStore.GetPTDsForPatientByDateRange(Host.PatientId, new DateTime(2024, 3, 2), new DateTime(2024, 3, 3), out ptds));
            Assert.Single(ptds);
            Assert.True(DataStore.GetPTDsForPatientByDateRange(Host.PatientId, new DateTime(2024, 4, 1), new DateTime(2024, 4, 3), out ptds));
            Assert.Empty(ptds);
            IList<DownloadDateRange> ranges;
            Assert.True(DataStore.GetPTDsForTimeSpan(Host.PatientId, TimeSpan.FromDays(30), out ptds, out ranges));
            // The time span query also reports the date range it covered, and the start of that
            // range is asserted exactly.
            Assert.Equal(new DateTime(2024, 3, 2, 3, 0, 0), Assert.Single(ranges).StartDate);
            PatientSummarizedTherapyData pstd;
            Assert.True(DataStore.GetPSTDForInteractionID(Host.PatientId, interactionId, out pstd));
            Assert.Equal(2, pstd.SummarizedDays.Count);
            // An unknown interaction id gives false.
            Assert.False(DataStore.GetPSTDForInteractionID(Host.PatientId, interactionId + 100, out pstd));

            // Publishing again by interaction id adds a second event for the same patient, after
            // the one raised by the import.
            DataStore.PublishTherapyDataReceived(interactionId);
            Assert.Equal(2, tables.PublishedEvents.Count);
            Assert.Equal(Host.PatientGuid, tables.PublishedEvents[1].PatientGuid);
        }
    }
}
