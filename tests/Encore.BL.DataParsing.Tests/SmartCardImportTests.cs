/*
 * Checks how DataStore.InsertSmartCardData imports a raw card image for a patient. It returns an
 * upload status and an interaction id, stores per-day health statistics for good sessions, and
 * records download statistics for cards that fail in whole or in part. Card images are ASCII lines
 * built by Host.Ascii: a header line followed by session or questionnaire lines, either produced
 * by Host.CardSession or written out by hand. The invalid-card records are read back through
 * GetInvalidSmartCardsByCompany and GetInvalidSmartCardsByID, with company and date filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Smart card imports and the statistics kept for cards that did not fully succeed.
    /// </summary>
    public class SmartCardImportTests
    {
        [Fact]
        public void InsertSmartCardData_GoodCard_StoresTherapyDays()
        {
            Host.Start();
            // The second session starts in the morning two days after the first. It is filed under
            // the day before its start, so the two keys asserted below are consecutive days.
            byte[] card = Host.Ascii("SC0 SN1001 M500 SleepDevice", Host.CardSession("2024-03-01T22:00", 25200, 25500), Host.CardSession("2024-03-03T06:00", 3600, 3700));
            int interactionId;

            DeviceDataUploadStatus status = DataStore.InsertSmartCardData(card, Host.PatientId, out interactionId);

            Assert.Equal(DeviceDataUploadStatus.SuccessfulWithTherapyData, status);
            Assert.True(interactionId > 0);
            SortedList<DateTime, HealthStats> days = SummarizedTherapyDataRetriever.GetHealthStatsForDateRange(Host.PatientId, new DateTime(2024, 3, 1), new DateTime(2024, 3, 5));
            Assert.Equal(new[] { new DateTime(2024, 3, 1), new DateTime(2024, 3, 2) }, days.Keys);
            // The first number passed to CardSession for the second session, 3600, shows up as
            // that day's mask-on duration.
            Assert.Equal(3600f, days.Values[1].GetStatistic(HealthNotificationStatistics.MaskOnDuration));
            // A fully good card leaves no invalid-card record.
            Assert.Empty(DataStore.GetInvalidSmartCardsByCompany(Host.CompanyId, null, null));
        }

        [Fact]
        public void InsertSmartCardData_BadChecksumAndDuplicate_StoresCardStatistics()
        {
            Host.Start();
            // The card holds three sessions: a good one, a hand-written line with a bad checksum,
            // and a copy of the first session with the same timestamp.
            byte[] card = Host.Ascii("SC0 SN1001 M500 SleepDevice", Host.CardSession("2024-03-01T22:00", 25200, 25500), "S 2024-03-02T23:30 21600 21900 7", Host.CardSession("2024-03-01T22:00", 25200, 25500));
            int interactionId;

            Assert.Equal(DeviceDataUploadStatus.ErrorSomeAreCorruptedOrMissingData, DataStore.InsertSmartCardData(card, Host.PatientId, out interactionId));

            SmartCardDownloadStatistics stats = Assert.Single(DataStore.GetInvalidSmartCardsByCompany(Host.CompanyId, null, null));
            Assert.Equal(1, stats.DiscardedRawBadChecksumCount);
            Assert.Equal(1, stats.DiscardedRawDuplicateTimeStampCount);
            // The counts add up: 3 trend sessions give 1 good session and 2 discarded ones, which
            // are the 1 bad checksum plus the 1 duplicate timestamp.
            Assert.Equal(3, stats.TrendSessionsCount);
            Assert.Equal(1, stats.GoodTherapySessionsCount);
            Assert.Equal(2, stats.DiscardedTherapySessionsCount);
            Assert.Equal(InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.PartialDataCorrupted, stats.FailureReason);
            Assert.Equal("SN1001", DataStore.GetInvalidSmartCardsByID(stats.ID).DeviceSerialNumber);
            // Another company id, or a from-date of tomorrow, filters the record out.
            Assert.Empty(DataStore.GetInvalidSmartCardsByCompany(Host.CompanyId + 1, null, null));
            Assert.Empty(DataStore.GetInvalidSmartCardsByCompany(Host.CompanyId, DateTime.UtcNow.AddDays(1), null));
        }

        [Fact]
        public void InsertSmartCardData_CardWithoutSessions_StoresQuestionnaireOrOldDataReason()
        {
            Tables tables = Host.Start();
            int interactionId;

            // A card with only a questionnaire line still counts as therapy data. The score 3.0 is
            // the mean of the answers 3, 4 and 2.
            Assert.Equal(DeviceDataUploadStatus.SuccessfulWithTherapyData, DataStore.InsertSmartCardData(Host.Ascii("SC0 SN1001 M500 SleepDevice", "Q FOSQ 2024-03-05 3,4,2"), Host.PatientId, out interactionId));
            Assert.Equal(3.0, Assert.Single(tables.QuestionnaireScores).Score);

            // A header-only card returns Successful but is still recorded as an invalid card, with
            // reason AttemptedToLoadOldData.
            Assert.Equal(DeviceDataUploadStatus.Successful, DataStore.InsertSmartCardData(Host.Ascii("SC0 SN1001 M500 SleepDevice"), Host.PatientId, out interactionId));
            Assert.Equal(InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AttemptedToLoadOldData, Assert.Single(DataStore.GetInvalidSmartCardsByCompany(Host.CompanyId, null, null)).FailureReason);
        }

        /// <summary>
        /// Text that is not a card fails with UndefinedParsingError. A well-formed card whose only
        /// session is rejected fails with AllDataCorrupted.
        /// </summary>
        [Theory]
        [InlineData("not a card", InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.UndefinedParsingError)]
        [InlineData("SC0 SN1 M1 Ventilator\nS 2024-03-01T22:00 10 10 1", InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AllDataCorrupted)]
        public void InsertSmartCardData_UnreadableCard_GivesErrorWithReason(string image, InvalidSmartcardFormatException.SmartCardDownloadFailureReasons reason)
        {
            Host.Start();
            int interactionId;

            Assert.Equal(DeviceDataUploadStatus.Error, DataStore.InsertSmartCardData(Host.Ascii(image), Host.PatientId, out interactionId));

            // The company filter is null here, and the record is still found.
            Assert.Equal(reason, Assert.Single(DataStore.GetInvalidSmartCardsByCompany(null, null, null)).FailureReason);
            // A failed import leaves no therapy interaction for the patient.
            Assert.Empty(DataStore.GetTherapyDataInteractionsByPatient(Host.PatientId, null, null));
        }
    }
}
