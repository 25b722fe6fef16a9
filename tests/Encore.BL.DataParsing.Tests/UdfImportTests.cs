/*
 * Checks DataStore.InsertUDFDeviceLog, which imports a device log for a patient. Sessions and
 * their waveforms are stored as therapy data, and device clear lines update the patient's message
 * interaction. Unreadable lines are logged as an invalid download when the LogInvalidUDFData
 * setting is on, and manual imports may replace the current prescription. Logs are ASCII lines
 * built by Host.Ascii from the constants below. Import fixes the serial and model to match Header,
 * and results are read back through DataStore and the Tables returned by Host.Start().
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.DataContainers.Prescription;
using Encore.PatientDeviceMessage.Contract;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Device (UDF) log imports: sessions, waveforms, device clears, invalid logs and prescriptions.
    /// </summary>
    public class UdfImportTests
    {
        /// <summary>
        /// The serial and model here match the values Import passes, SN2002 and M600.
        /// </summary>
        private const string Header = "UDF SN2002 M600";
        /// <summary>
        /// A session line carries an id, a start time, two numbers, a mode and the settings in use.
        /// Sessions 7 and 8 differ in mode and settings.
        /// </summary>
        private const string Session7 = "S 7 2024-04-10T22:15 27000 27300 CPAP Pressure=10 Ramp=5";
        private const string Session8 = "S 8 2024-04-11T21:45 18000 18120 Auto MinPressure=6 MaxPressure=12";
        /// <summary>
        /// A device clear line, whose time falls before Session8 starts.
        /// </summary>
        private const string Clear = "D UserEventError 32788 2024-04-11T08:00";

        /// <summary>
        /// interactionId is zeroed and passed by ref, and the store writes the new interaction id
        /// back through it for the reads that follow.
        /// </summary>
        private static DeviceDataUploadStatus Import(TransportTypes transport, int patientId, byte[] log, out int interactionId)
        {
            interactionId = 0;
            return DataStore.InsertUDFDeviceLog(transport, patientId, "SN2002", "M600", "FW1", log, true, ref interactionId);
        }

        [Fact]
        public void InsertUDFDeviceLog_WithSessions_StoresThemWithTheirWaveforms()
        {
            Host.Start();
            int interactionId;

            // Waveform lines are tied to session 7 by its id, so session 8 has none.
            DeviceDataUploadStatus status = Import(TransportTypes.WirelessMSIR, Host.PatientId, Host.Ascii(Header, Session7, Session8, "W 7 Flow 12,15,11,9", "W 7 Pressure 10,10,11,10"), out interactionId);

            Assert.Equal(DeviceDataUploadStatus.SuccessfulWithTherapyData, status);
            PatientTherapyDeviceData ptd;
            Assert.True(DataStore.GetPTDForInteractionID(interactionId, out ptd));
            Assert.Equal(new uint[] { 7, 8 }, ptd.Sessions.Select(s => s.SessionID));
            // Channel sets are keyed by session id.
            Assert.Equal(new[] { "Flow", "Pressure" }, ptd.ChannelSets[7].Select(c => c.Name));
            // HasPeriodicData is true only for the session that has waveforms.
            Assert.Equal(new[] { true, false }, ptd.Sessions.Select(s => s.HasPeriodicData));
            Assert.Equal(TransportTypes.WirelessMSIR, ptd.TransportSource);
            // The latest session id comes back as 8 through both the int patient id overload and
            // the patient GUID overload.
            Assert.Equal(8u, DataStore.GetLatestPatientAppSessionIdBySerial(Host.PatientId, "SN2002"));
            Assert.Equal(8u, DataStore.GetLatestPatientAppSessionIdBySerial(Host.PatientGuid, "SN2002"));
        }

        [Fact]
        public void InsertUDFDeviceLog_NoPatientOrEmptyLog_StoresNothing()
        {
            Host.Start();
            int interactionId;

            // Patient id 0 cannot be matched. An empty log and a header-only log both report
            // Successful. None of the three imports leaves an interaction behind.
            Assert.Equal(DeviceDataUploadStatus.ErrorCantMatchPatient, Import(TransportTypes.WirelessMSIR, 0, Host.Ascii(Header, Session7), out interactionId));
            Assert.Equal(DeviceDataUploadStatus.Successful, Import(TransportTypes.WirelessMSIR, Host.PatientId, new byte[0], out interactionId));
            Assert.Equal(DeviceDataUploadStatus.Successful, Import(TransportTypes.WirelessMSIR, Host.PatientId, Host.Ascii(Header), out interactionId));
            Assert.Empty(DataStore.GetTherapyDataInteractionsByPatient(Host.PatientId, null, null));
        }

        [Fact]
        public void InsertUDFDeviceLog_NewerDeviceClear_UpdatesMessageInteractionOnce()
        {
            Tables tables = Host.Start();
            MessageInteraction before = new MessageInteraction { InteractionID = 5, DeliveryStateTime = new DateTime(2024, 4, 1) };
            tables.MessageInteractions[Host.PatientId] = before;
            int interactionId;

            // A log with only a clear reports SuccessfulWithNoData. The clear's time becomes the
            // delivery state time and marks delivery as pending.
            Assert.Equal(DeviceDataUploadStatus.SuccessfulWithNoData, Import(TransportTypes.WirelessMSIR, Host.PatientId, Host.Ascii(Header, Clear), out interactionId));

            MessageInteraction after = tables.MessageInteractions[Host.PatientId];
            Assert.Equal(new DateTime(2024, 4, 11, 8, 0, 0), after.DeliveryStateTime);
            Assert.True(after.DeliveryPending);

            // The first import replaced the stored interaction, so the original object is put back
            // before the second run.
            tables.MessageInteractions[Host.PatientId] = before;
            // Here Session8 starts after the clear, and the stored object is left untouched, which
            // Assert.Same checks by reference.
            Import(TransportTypes.WirelessMSIR, Host.PatientId, Host.Ascii(Header, Session8, Clear), out interactionId);
            Assert.Same(before, tables.MessageInteractions[Host.PatientId]);
        }

        [Fact]
        public void InsertUDFDeviceLog_BadLinesWithLoggingOn_StoresInvalidDownloadAndReasons()
        {
            Host.Start();
            // The setting is written to the exe config and restored in finally, so a failing
            // assertion cannot leave it switched on for other tests.
            SetLogInvalidUDFData("true");
            int interactionId;
            try
            {
                // One good session plus one line the parser cannot read gives a partly corrupted
                // result.
                DeviceDataUploadStatus status = Import(TransportTypes.WirelessMSIR, Host.PatientId, Host.Ascii(Header, Session7, "X garbage line"), out interactionId);

                Assert.Equal(DeviceDataUploadStatus.ErrorSomeAreCorruptedOrMissingData, status);
            }
            finally
            {
                SetLogInvalidUDFData(null);
            }
            InvalidUDFDownload invalid = Assert.Single(DataStore.GetInvalidUDFDownloadsByCompany(Host.CompanyId, null, null));
            // The stored reason and the per-line error list are read back by the invalid
            // download's id, and the record points at the import's interaction.
            Assert.Equal(UDFDownloadFailureReasons.GaugeTestInformationPresent, DataStore.GetInvalidUDFDownloadByID(invalid.InvalidUDFDownloadID).FailureReason);
            Assert.Equal(new[] { UDFParserErrorType.InvalidPacket }, DataStore.GetInvalidUDFDownloadErrorsByID(invalid.InvalidUDFDownloadID));
            Assert.Equal(interactionId, invalid.InteractionID);
        }

        [Fact]
        public void InsertUDFDeviceLog_ManualWithRxFeature_ReplacesRxAndNotifies()
        {
            Tables tables = Host.Start();
            // The feature flag and the notification setting are what set this test apart from the
            // next one, where the prescription is kept.
            tables.FeatureFlags.Add(new FeatureFlagRow(Host.CompanyId, "DownloadRxFromTherapyData", true));
            tables.EntitySettings.Add(new EntitySettingRow(Host.CompanyId, null, "NotificationFlagDownloadRxChange", "true"));
            DeviceRxData current = new DeviceRxData { PatientID = Host.PatientId, PrescriptionType = PrescriptionTypes.CPAP, InteractionTime = new DateTime(2024, 1, 1), InteractionGUID = Guid.NewGuid() };
            current.DeviceRxSettings.Add(new Dictionary<string, DeviceRxSetting> { { "Pressure", new DeviceRxSetting { CurrentValue = "8" } } });
            tables.CurrentPrescriptions[Host.PatientId] = current;
            int interactionId;

            // A manual import with two sessions replaces the prescription with the settings of the
            // later session, Session8.
            Import(TransportTypes.Manual, Host.PatientId, Host.Ascii(Header, Session7, Session8), out interactionId);

            DeviceRxData rx = tables.CurrentPrescriptions[Host.PatientId];
            Assert.Equal(new[] { "MaxPressure", "MinPressure" }, rx.DeviceRxSettings[0].Keys.OrderBy(k => k));
            Assert.Equal(interactionId, rx.DownloadInteractionID);
            // The new InteractionTime is Session8's start plus its first number: 21:45 plus 18000
            // seconds, which is five hours, gives 02:45 on the next day.
            Assert.Equal(new DateTime(2024, 4, 12, 2, 45, 0), rx.InteractionTime);
            NotificationRow notification = Assert.Single(tables.Notifications, n => n.Reason == NotificationEvent.PatientRxModified);
            Assert.Equal("Clinician modified prescription after import.", notification.Data);
        }

        [Fact]
        public void InsertUDFDeviceLog_ManualWithoutRxFeature_KeepsRx()
        {
            Tables tables = Host.Start();
            DeviceRxData current = new DeviceRxData { PatientID = Host.PatientId, InteractionTime = new DateTime(2024, 1, 1) };
            tables.CurrentPrescriptions[Host.PatientId] = current;
            int interactionId;

            Import(TransportTypes.Manual, Host.PatientId, Host.Ascii(Header, Session7), out interactionId);

            // Without the feature flag, the same stored prescription object stays in place.
            Assert.Same(current, tables.CurrentPrescriptions[Host.PatientId]);
        }

        /// <summary>
        /// A null value removes the key, and any other value replaces it.
        /// </summary>
        private static void SetLogInvalidUDFData(string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("LogInvalidUDFData");
            if (value != null)
            {
                config.AppSettings.Settings.Add("LogInvalidUDFData", value);
            }
            // Saving writes the file, and RefreshSection makes the next
            // ConfigurationManager.AppSettings read pick up the change instead of the cached
            // section.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
