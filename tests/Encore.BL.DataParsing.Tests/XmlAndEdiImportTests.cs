/*
 * Tests DataStore's XML and EDI therapy-download inserts, then reads the results back through its
 * getters. Each test calls Host.Start first and uses Host.PatientId and Host.CompanyId as the
 * owner of what it stores. The XML tests share one compliance document from Compliance(). The
 * bulk-import tests also add an ImportEntities row whose GUID matches the document's
 * InteractionGUID, which ties the incoming download to that row.
 */
using System;
using System.Xml;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.EDI.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Xunit;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Compliance XML, bulk-import and EDI downloads.
    /// </summary>
    public class XmlAndEdiImportTests
    {
        /// <summary>
        /// Appears both as the document's InteractionGUID and in each ImportEntityRow, and the bulk
        /// insert must return it as entityId.
        /// </summary>
        private const string EntityGuid = "6f1c2a9e-3b7d-4e21-9a55-0c8d7e6b1f42";

        /// <summary>
        /// Builds a new document on every call, so no test sees another's changes; its two sessions
        /// are listed newest first (May 2 at 23:00, then May 1 at 22:30).
        /// </summary>
        private static XmlDocument Compliance()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<EDI_Import><Interaction InteractionGUID=\"" + EntityGuid + "\"/><Device SerialNumber=\"SN3003\" ModelNumber=\"M700\"/>"
                + "<Session Start=\"2024-05-02T23:00\" MaskOn=\"25000\" Blower=\"25200\"/><Session Start=\"2024-05-01T22:30\" MaskOn=\"28000\" Blower=\"28100\"/></EDI_Import>");
            return document;
        }

        [Fact]
        public void InsertXMLTherapyDeviceData_StoresDownloadWithItsDays()
        {
            Host.Start();
            int interactionId;

            // The overload without a company id reports its outcome as a status and gives the new
            // download's id through interactionId.
            Assert.Equal(DeviceDataUploadStatus.SuccessfulWithTherapyData, DataStore.InsertXMLTherapyDeviceData(Compliance(), Host.PatientId, out interactionId));

            PatientTherapyDeviceData ptd;
            Assert.True(DataStore.GetPTDForInteractionID(interactionId, out ptd));
            Assert.Equal("SN3003", ptd.SerialNumber);
            Assert.Equal(2, ptd.Sessions.Count);
            // The keys must come back ascending, May 1 then May 2, even though the document lists
            // May 2 first; both dates fall inside the May 1 to May 3 range.
            Assert.Equal(new[] { new DateTime(2024, 5, 1), new DateTime(2024, 5, 2) }, SummarizedTherapyDataRetriever.GetHealthStatsForDateRange(Host.PatientId, new DateTime(2024, 5, 1), new DateTime(2024, 5, 3)).Keys);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 0)]
        public void InsertXMLTherapyDeviceData_BulkImport_StoresOnlyIncompleteEntities(bool complete, int storedDownloads)
        {
            // The row carries interaction id 42 and the complete flag; per the theory data, false
            // leads to one stored download and true to none.
            Host.Start().ImportEntities.Add(new ImportEntityRow(Host.CompanyId, EntityType.Compliance, EntityGuid, 42, complete));
            int interactionId;
            string entityId;
            bool timeout;

            Assert.True(DataStore.InsertXMLTherapyDeviceData(Host.CompanyId, Compliance(), Host.PatientId, out interactionId, out entityId, out timeout));

            Assert.Equal(EntityGuid, entityId);
            Assert.False(timeout);
            Assert.Equal(storedDownloads, DataStore.GetTherapyDataInteractionsByPatient(Host.PatientId, null, null).Count);
            // Either way, the id reported is the 42 taken from the import row.
            Assert.Equal(42, interactionId);
            PatientTherapyDeviceDataRaw raw;
            // Raw data and parsed PTD are found only when the row was incomplete.
            Assert.Equal(!complete, DataStore.GetRawTherapyDataForInteractionID(interactionId, out raw));
            PatientTherapyDeviceData ptd;
            Assert.Equal(!complete, DataStore.GetPTDForInteractionID(interactionId, out ptd));
        }

        [Fact]
        public void InsertXMLTherapyDeviceData_BulkImport_UnreadableStoredDownload_Fails()
        {
            Host.Start().ImportEntities.Add(new ImportEntityRow(Host.CompanyId, EntityType.Compliance, EntityGuid, 42, false));
            int interactionId;
            // Stores a normal download first, so one exists to be damaged.
            DataStore.InsertXMLTherapyDeviceData(Compliance(), Host.PatientId, out interactionId);
            // Replaces only RawData with an unclosed root element, keeping the record's other
            // fields; the bulk insert after this must return false.
            Database.Current.Downloads[interactionId] = Database.Current.Downloads[interactionId] with { RawData = Host.Ascii("<EDI_Import>") };
            string entityId;
            bool timeout;

            Assert.False(DataStore.InsertXMLTherapyDeviceData(Host.CompanyId, Compliance(), Host.PatientId, out interactionId, out entityId, out timeout));
        }

        [Fact]
        public void InsertEDITherapyDeviceData_StoresPlainTherapyData()
        {
            Host.Start();
            // The one session's 25200 seconds is seven hours, matching the 22:00 to 05:00 range.
            PatientTherapyDeviceData ptd = new PatientTherapyDeviceData { SerialNumber = "SN4004", StartRange = new DateTime(2024, 6, 1, 22, 0, 0), EndRange = new DateTime(2024, 6, 2, 5, 0, 0) };
            ptd.Sessions.Add(new TherapySession { SessionID = 1, StartTime = new DateTime(2024, 6, 1, 22, 0, 0), MaskOnSeconds = 25200, BlowerSeconds = 25200 });
            DownloadInfo dl = new DownloadInfo { PTD = ptd, PatientId = Host.PatientId };
            bool timeout;

            // The insert fills dl.InteractionId, which the reads below depend on.
            Assert.True(DataStore.InsertEDITherapyDeviceData(Host.CompanyId, dl, out timeout));

            PatientTherapyDeviceDataRaw raw;
            Assert.True(DataStore.GetRawTherapyDataForInteractionID(dl.InteractionId, out raw));
            Assert.Equal(StoredTherapyDataTypes.plainTherapyData, raw.StoredTherapyDataType);
            PatientTherapyDeviceData stored;
            Assert.True(DataStore.GetPTDForInteractionID(dl.InteractionId, out stored));
            Assert.Equal("SN4004", stored.SerialNumber);
            // Reusing the same PTD for a different patient id must throw DataAccessException
            // rather than return false.
            Assert.Throws<Encore.Exception.DataAccessException>(() => DataStore.InsertEDITherapyDeviceData(Host.CompanyId, new DownloadInfo { PTD = ptd, PatientId = Host.PatientId + 1 }, out timeout, null, StoredTherapyDataTypes.plainTherapyData));
        }
    }
}
