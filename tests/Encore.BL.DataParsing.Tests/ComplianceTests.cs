/*
 * Imports smart card and UDF data through Host and checks what SummarizedTherapyDataRetriever and
 * PatientQuickAndUsageScoreCalculation read back: best 30-of-90-day windows, compliance periods,
 * health stats, usage, summaries rebuilt from stored sessions, and usage scores. Host.Start()
 * returns the Tables whose rows the tests inspect or edit directly, such as removing summarized
 * days to force a resummary. Nights feeds Host.Card with nightly mask-on seconds, so the expected
 * days, windows and percentages follow from counting the five-hour nights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Summaries read back, health stats, usage, compliance periods and scores.
    /// </summary>
    public class ComplianceTests
    {
        private static readonly DateTime FirstNight = new DateTime(2024, 3, 1);

        /// <summary>
        /// Mask-on seconds for a number of nights, the first compliant ones at 5 hours and the rest at 2.
        /// </summary>
        private static int[] Nights(int count, int compliant)
        {
            return Enumerable.Range(0, count).Select(i => i < compliant ? 18000 : 7200).ToArray();
        }

        /// <summary>
        /// Wraps FindBest30in90DaysCompliance with fresh ref values, discards the found end, and
        /// passes false as its last argument.
        /// </summary>
        private static Best30in90ReturnCode Best30(DateTime start, DateTime end, out DateTime? foundStart, out float percent)
        {
            DateTime? foundEnd = null;
            foundStart = null;
            percent = 0;
            return SummarizedTherapyDataRetriever.FindBest30in90DaysCompliance(Host.PatientId, start, end, ref foundStart, ref foundEnd, ref percent, false);
        }

        [Fact]
        public void FindBest30in90DaysCompliance_GivesBestWindowAndPercentage()
        {
            Host.Start();
            // Reversed, the 40 nights put the 15 two-hour nights first and the 25 five-hour nights
            // on days 15 to 39, taking one night a day from FirstNight, as the expected start
            // implies.
            Host.Import(Host.Card(FirstNight, Nights(40, 25).Reverse().ToArray()));
            DateTime? start;
            float percent;

            Assert.Equal(Best30in90ReturnCode.Ok, Best30(FirstNight, FirstNight.AddDays(60), out start, out percent));

            // The only 30-day window that holds all 25 compliant nights is days 10 to 39, so it
            // starts at day 10 and scores 25/30, about 83.33 percent, compared to three decimals.
            Assert.Equal(FirstNight.AddDays(10), start);
            Assert.Equal(25f / 30 * 100, percent, 3);
        }

        /// <summary>
        /// In order: 20 of 30 compliant nights is too few hours, 10 nights cannot fill 30 days, no
        /// import gives no data, and a start 60 days after the end is an invalid look-back range.
        /// </summary>
        [Theory]
        [InlineData(30, 20, 0, 60, Best30in90ReturnCode.InsufficientHours)]
        [InlineData(10, 10, 0, 60, Best30in90ReturnCode.NotEnoughDays)]
        [InlineData(0, 0, 0, 60, Best30in90ReturnCode.NoData)]
        [InlineData(30, 30, 60, 0, Best30in90ReturnCode.LookBackInvalidRange)]
        public void FindBest30in90DaysCompliance_ShortOrLowUsage_SaysWhy(int nights, int compliant, int startOffset, int endOffset, Best30in90ReturnCode expected)
        {
            Host.Start();
            // Skips the import for the NoData case, so the patient has no stored nights at all.
            if (nights > 0)
            {
                Host.Import(Host.Card(FirstNight, Nights(nights, compliant)));
            }
            DateTime? start;
            float percent;

            Assert.Equal(expected, Best30(FirstNight.AddDays(startOffset), FirstNight.AddDays(endOffset), out start, out percent));
        }

        [Fact]
        public void UpdateBest30in90DaysCompliance_StoresPeriodAndSetsCmsFlagAfter90Days()
        {
            Tables tables = Host.Start();
            Host.Import(Host.Card(FirstNight, Nights(60, 60)));

            SummarizedTherapyDataRetriever.UpdateBest30in90DaysCompliance(Host.PatientId, false);

            // Sixty compliant nights give the first 30 days, FirstNight to day 29, as the best
            // period at 100 percent; with only 60 days the CMS notification flag stays off.
            Assert.Equal(new Best30PeriodRow(FirstNight, FirstNight.AddDays(29), 100f), tables.Best30Periods[Host.PatientId]);
            Assert.False(tables.Patients[Host.PatientId].CMSAchievedNotificationRequired);

            // Thirty more nights from day 60 make the data run from day 0 to day 89, a full 90
            // days, so the same update now sets the flag.
            Host.Import(Host.Card(FirstNight.AddDays(60), Nights(30, 30)));
            SummarizedTherapyDataRetriever.UpdateBest30in90DaysCompliance(Host.PatientId, false);
            Assert.True(tables.Patients[Host.PatientId].CMSAchievedNotificationRequired);
        }

        [Fact]
        public void FindCompliancePeriods_GiveUsageBoundsInTherapyDayTime()
        {
            Host.Start();
            Host.Import(Host.Card(FirstNight, Nights(10, 10)));
            DateTime? start = null, end = null, first = null, last = null;
            bool usage;

            Assert.True(SummarizedTherapyDataRetriever.FindCMSCompliancePeriod(Host.PatientId, ref start, ref end, out usage));
            Assert.True(usage);
            // The bounds sit 10 hours after midnight on the dates of the first and tenth nights,
            // so they are given in therapy-day time rather than at midnight.
            Assert.Equal(FirstNight.AddHours(10), start);
            Assert.Equal(FirstNight.AddDays(9).AddHours(10), end);

            Assert.True(SummarizedTherapyDataRetriever.FindCompliancePeriod(Host.PatientId, ref start, ref end, ref first, ref last, out usage));
            Assert.Equal(FirstNight.AddHours(10), first);

            // After Host.Start() again the patient has no data, as the false results show: no CMS
            // period is found and usage is false.
            Host.Start();
            Assert.False(SummarizedTherapyDataRetriever.FindCMSCompliancePeriod(Host.PatientId, ref start, ref end, out usage));
            Assert.False(usage);
        }

        [Fact]
        public void HealthStatsAndUsage_ReadFromStoredDays()
        {
            Host.Start();
            Host.Import(Host.Card(FirstNight, 18000, 7200, 3600));

            // The three nights are 5, 2 and 1 hours on days 0 to 2. A window inside the evening of
            // day 2 returns days 1 and 2, reaching one day before the window. A window that ends
            // at midnight on FirstNight returns nothing.
            SortedList<DateTime, HealthStats> download = SummarizedTherapyDataRetriever.GetHealthStatsForDownload(Host.PatientId, FirstNight.AddDays(2).AddHours(22), FirstNight.AddDays(2).AddHours(23), 1);
            Assert.Equal(new[] { FirstNight.AddDays(1), FirstNight.AddDays(2) }, download.Keys);
            Assert.Empty(SummarizedTherapyDataRetriever.GetHealthStatsForDownload(Host.PatientId, DateTime.MinValue, FirstNight, 1));

            // Usage for the last two days is the mask-on seconds of nights 1 and 2, 7200 and 3600.
            SortedList<DateTime, float> usage = SummarizedTherapyDataRetriever.GetUsageForPatient(Host.PatientId, 2, true);
            Assert.Equal(new[] { 7200f, 3600f }, usage.Values);
        }

        [Fact]
        public void GetPSTD_ByInteractionAndRange_ResummarizesMissingDays()
        {
            Tables tables = Host.Start();
            int interactionId = Host.Import(Host.Card(FirstNight, 18000, 7200, 3600));

            // The import's three nights give three days; an interaction ID that was never created
            // throws EncoreNetException.
            Assert.Equal(3, SummarizedTherapyDataRetriever.GetPSTD(Host.PatientId, interactionId).SummarizedDays.Count);
            Assert.Throws<Encore.Exception.EncoreNetException>(() => SummarizedTherapyDataRetriever.GetPSTD(Host.PatientId, interactionId + 100));

            // Deleting the stored day 1 forces GetPSTD to summarize it again, and the test then
            // expects that day both in the result and back in the table.
            tables.SummarizedDays.Remove((Host.PatientId, FirstNight.AddDays(1)));
            PatientSummarizedTherapyData pstd = SummarizedTherapyDataRetriever.GetPSTD(Host.PatientId, FirstNight, FirstNight.AddDays(1));
            Assert.Equal(new[] { FirstNight, FirstNight.AddDays(1) }, pstd.SummarizedDays.Keys);
            Assert.True(tables.SummarizedDays.ContainsKey((Host.PatientId, FirstNight.AddDays(1))));

            // A span from 20:00 on day 2 to 10:00 on day 3 gives only day 2, since there is no
            // night on day 3.
            pstd = SummarizedTherapyDataRetriever.GetPSTDByTimeSpanUTC(Host.PatientId, FirstNight.AddDays(2).AddHours(20), FirstNight.AddDays(3).AddHours(10));
            Assert.Equal(new[] { FirstNight.AddDays(2) }, pstd.SummarizedDays.Keys);
        }

        [Fact]
        public void GetPSTD_Resummary_KeepsTheSessionsOfTheTherapyDays()
        {
            Tables tables = Host.Start();
            // Both sessions start on the same calendar date, two days after FirstNight. The 01:00
            // one is shifted back by the start-of-day hour into the previous therapy day (day 1),
            // while the 22:00 one stays on day 2.
            Host.Import(Host.Ascii("SC0 SN1001 M500 SleepDevice", Host.CardSession("2024-03-03T01:00", 18000, 18000), Host.CardSession("2024-03-03T22:00", 7200, 7200)));
            // Clearing both summary tables leaves only the stored sessions, so each GetPSTD below
            // must rebuild its day and return only that day's session.
            tables.SummarizedDays.Clear();
            tables.SummarizedSessions.Clear();

            PatientSummarizedTherapyData pstd = SummarizedTherapyDataRetriever.GetPSTD(Host.PatientId, FirstNight.AddDays(1), FirstNight.AddDays(1));
            Assert.Equal(new[] { FirstNight.AddDays(1) }, pstd.SummarizedDays.Keys);
            Assert.Equal(new[] { new DateTime(2024, 3, 3, 1, 0, 0) }, pstd.SummarizedSessions.Keys);

            pstd = SummarizedTherapyDataRetriever.GetPSTD(Host.PatientId, FirstNight.AddDays(2), FirstNight.AddDays(2));
            Assert.Equal(new[] { new DateTime(2024, 3, 3, 22, 0, 0) }, pstd.SummarizedSessions.Keys);
        }

        [Fact]
        public void ProcessReferralPatientData_SummarizesWithoutStoring()
        {
            Tables tables = Host.Start();
            PatientSummarizedTherapyData pstd;

            // The UDF line is session 7, starting at 22:15 with 27000 mask-on and 27300 blower
            // seconds from a CPAP source. It lands on its own calendar date as therapy day, and no
            // interaction row appears, so nothing is stored.
            PatientTherapyDeviceData ptd = SummarizedTherapyDataRetriever.ProcessReferralPatientData(Host.Ascii("UDF SN2002 M600", "S 7 2024-04-10T22:15 27000 27300 CPAP Pressure=10"), 12, -5, out pstd);

            Assert.Equal(1, ptd.Sessions.Count);
            Assert.Equal(new[] { new DateTime(2024, 4, 10) }, pstd.SummarizedDays.Keys);
            Assert.Empty(tables.Interactions);
        }

        [Fact]
        public void CalculatePatientQuickAndUsageScores_StoresScoresFromUsageAndSettings()
        {
            Tables tables = Host.Start();
            Host.Import(Host.Card(FirstNight, Nights(30, 20)));
            // A patient setting sets the minimum usage to 1 hour, which all 30 nights, at 2 or 5
            // hours, pass.
            tables.EntitySettings.Add(new EntitySettingRow(null, Host.PatientId, "MinimumUsageHours", "1"));
            PatientQuickAndUsageScoreCalculation calculation = new PatientQuickAndUsageScoreCalculation();

            calculation.CalculatePatientQuickAndUsageScores(Host.PatientId, TransportTypes.SmartCard);
            // Twenty of the 30 nights at 5 hours give 66.7 percent, stored as 67, beside 100 and
            // the 30 days counted. The one-argument overload records Host.UserName and no company.
            Assert.Equal(new ScoreRow(100, 30, 67, Host.UserName, null), tables.Scores[Host.PatientId]);

            // The longer overload stores the user name and company ID it is given instead.
            calculation.CalculatePatientQuickAndUsageScores(Host.PatientId, "other", TransportTypes.SmartCard, Host.StartOfDayHour, Host.TimeZoneOffset, Host.CompanyId);
            Assert.Equal(new ScoreRow(100, 30, 67, "other", Host.CompanyId), tables.Scores[Host.PatientId]);
        }

        [Fact]
        public void CalculatePatientQuickAndUsageScores_QuickScoreKeepsToItsOwnDaysAcrossAGap()
        {
            Tables tables = Host.Start();
            Host.Import(Host.Card(FirstNight, Nights(10, 10)));
            // The second card starts at day 20, which leaves days 10 to 19 empty, puts days 20 to
            // 29 at 5 hours and puts days 30 to 39 at 2 hours. The 40-day setting makes the fetch
            // reach back over the gap to day 0.
            Host.Import(Host.Card(FirstNight.AddDays(20), Nights(20, 10)));
            tables.EntitySettings.Add(new EntitySettingRow(null, Host.PatientId, "MaximumUsageDays", "40"));

            new PatientQuickAndUsageScoreCalculation().CalculatePatientQuickAndUsageScores(Host.PatientId, TransportTypes.SmartCard);

            // 20 of the 40 fetched days are compliant, 10 of the last 30.
            Assert.Equal(new ScoreRow(50, 40, 33, Host.UserName, null), tables.Scores[Host.PatientId]);
        }
    }
}
