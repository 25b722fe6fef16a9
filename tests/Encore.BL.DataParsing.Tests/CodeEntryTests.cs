/*
 * Checks that typed-in VIC 90 compliance codes are validated and stored, and that performance
 * check codes are decoded, parsed, turned into an interaction and stored. Each fact that touches
 * stored data calls Host.Start() first. The saved rows are then read back through DataStore or
 * Encore.DAL.SqlServer.Database.Current to prove what was kept. The theory checks the error key
 * and the count of decoded codes that each kind of bad input yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Encore.DataContainers;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Codes typed in: VIC 90 compliance codes and performance checks.
    /// </summary>
    public class CodeEntryTests
    {
        /// <summary>
        /// Builds a record that every check accepts: a nonblank code, an end date after the start,
        /// 70 compliant days of 90 and 25 of 30. The refusal test starts from it and breaks one
        /// field for each rule.
        /// </summary>
        private static ComplianceVIC90InteractionData Vic90()
        {
            return new ComplianceVIC90InteractionData
            {
                PatientID = Host.PatientId,
                VIC90Code = "A1B2C3",
                StartDate = new DateTime(2024, 1, 1),
                EndDate = new DateTime(2024, 3, 31),
                CompliantDaysIn90DayPeriod = 70,
                CompliantDaysIn30DayPeriod = 25
            };
        }

        [Fact]
        public void InsertComplianceVIC90_ValidCode_IsStored()
        {
            Host.Start();
            ComplianceVIC90InteractionData vic = Vic90();
            ValidationResults results;

            Assert.Equal(VIC90UploadStatus.Success, DataStore.InsertComplianceVIC90(vic, out results));

            // Expects the insert to assign a positive interaction ID and a non-empty GUID, and to
            // store this very instance, not a copy, under that ID.
            Assert.True(vic.InteractionID > 0);
            Assert.NotEqual(Guid.Empty, vic.InteractionGUID);
            Assert.Same(vic, Encore.DAL.SqlServer.Database.Current.ComplianceVIC90[vic.InteractionID]);
        }

        [Fact]
        public void InsertComplianceVIC90_InvalidOrMissing_IsRefused()
        {
            Host.Start();
            ComplianceVIC90InteractionData vic = Vic90();
            // A code of only whitespace counts as missing, an end date before the start is an
            // invalid range, and 31 compliant days cannot fit a 30-day period; one call reports
            // all three, in that order.
            vic.VIC90Code = " ";
            vic.EndDate = new DateTime(2023, 12, 1);
            vic.CompliantDaysIn30DayPeriod = 31;
            ValidationResults results;

            Assert.Equal(VIC90UploadStatus.ValidationError, DataStore.InsertComplianceVIC90(vic, out results));
            Assert.Equal(new[] { "ComplianceVIC90VR_MissingCode", "ComplianceVIC90VR_InvalidDateRange", "ComplianceVIC90VR_InvalidCompliantDays" }, results.Select(r => r.Key));
            // A null record gives DeviceBLLError rather than a validation error, and neither
            // refused call leaves a row behind.
            Assert.Equal(VIC90UploadStatus.DeviceBLLError, DataStore.InsertComplianceVIC90(null, out results));
            Assert.Empty(Encore.DAL.SqlServer.Database.Current.ComplianceVIC90);
        }

        [Fact]
        public void PerformanceCheck_DecodedParsedAndStored()
        {
            Host.Start();

            // Each code is five hex bytes whose last equals the sum of the first four:
            // 0x05+0x1A+0x2B+0x3C is 0x86 (134), and 0x06 with three zeros gives 0x06.
            DevicePerformanceCheckParseResults parsed = DataStore.ParseAndPopulatePerformanceCheckCodes(new List<string> { "051A2B3C86", "0600000006" });

            Assert.True(parsed.ValidationResults.IsValid);
            Assert.Equal(2, parsed.PerformanceCodes.Count);
            PerformanceCheckBase check = DataStore.ParsePerformanceCheckRaw(parsed.PerformanceCodes[0]);
            Assert.Equal(new byte[] { 5, 26, 43, 60 }, new[] { check.SequenceNumber, check.Measurement1, check.Measurement2, check.Measurement3 });
            // The second code can also be read with an explicit V1_0 version and gives sequence
            // number 6.
            Assert.Equal(6, DataStore.ParsePerformanceCheckRaw(parsed.PerformanceCodes[1], Zentevik.Obtedex.TherapyDataContainers.PerformanceCheckVersion.V1_0).SequenceNumber);

            DevicePerformanceCheckInteractionData data = DataStore.PopulatePerformanceCheckInteractionFromRaw(parsed.PerformanceCodes, Host.PatientId, Host.CompanyId, DalTransportTypes.Manual);
            Assert.Equal(7, data.CreatedByPersonID);
            Assert.True(DataStore.InsertPerformanceCheckData(data));
            Assert.Same(data, DataStore.GetDevicePerformanceCheckByInteractionID(data.InteractionID));
            // The latest sequence number comes from the second code, 6, not from the first, 5.
            Assert.Equal((byte)6, DataStore.GetLatestDevicePerformanceCheckSequenceNumberByPatientID(Host.PatientId));
            // An interaction with no codes is refused, while one built from a single code with no
            // transport type is accepted.
            Assert.False(DataStore.InsertPerformanceCheckData(new DevicePerformanceCheckInteractionData(), Host.UserName));
            Assert.True(DataStore.InsertPerformanceCheckData(DataStore.PopulatePerformanceCheckInteractionFromRaw(parsed.PerformanceCodes.Take(1).ToList(), Host.PatientId, Host.CompanyId, null), Host.UserName));
        }

        /// <summary>
        /// An empty list and an unreadable code (XYZ) each give one error and no decoded codes,
        /// even when a good code comes first. A last byte one off from the sum (87 instead of 86)
        /// keeps only the code before it, so the valid third code is not counted either.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "PerformanceCheck_EmptyListPassed", 0)]
        [InlineData(new[] { "051A2B3C86", "XYZ" }, "PerformanceCheck_BadVersion", 0)]
        [InlineData(new[] { "051A2B3C86", "051A2B3C87", "0600000006" }, "PerformanceCheck_CodeError", 1)]
        public void ParseAndPopulatePerformanceCheckCodes_BadInput_IsReported(string[] codes, string key, int decoded)
        {
            DevicePerformanceCheckParseResults parsed = DataStore.ParseAndPopulatePerformanceCheckCodes(codes.ToList());

            Assert.Equal(key, Assert.Single(parsed.ValidationResults).Key);
            Assert.Equal(decoded, parsed.PerformanceCodes.Count);
        }
    }
}
