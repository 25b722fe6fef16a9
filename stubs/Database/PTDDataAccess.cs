// Stand-in for the SQL Server database: reads stored device downloads from the in-memory tables.
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using Encore.Utilities;
using System.Collections.Generic;
using System.Linq;
using System;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// Reads stored device downloads from the in-memory tables.
    /// </summary>
    public class PTDDataAccess : IPTDDataAccess
    {
        /// <summary>
        /// The interaction's GUID and patient id; (Guid.Empty, 0) for an unknown interaction.
        /// </summary>
        public KeyValuePair<Guid, int> GetInteractionById(int interactionId)
        {
            InteractionRow interaction;
            return Database.Current.Interactions.TryGetValue(interactionId, out interaction) ? new KeyValuePair<Guid, int>(interaction.Guid, interaction.PatientId) : new KeyValuePair<Guid, int>(Guid.Empty, 0);
        }

        public bool LoadByInteractionID(int interactionId, out PatientTherapyDeviceDataRaw raw)
        {
            DownloadRow row;
            raw = Database.Current.Downloads.TryGetValue(interactionId, out row) ? ToRaw(row) : null;
            return raw != null;
        }

        public bool LoadByPatientID(int patientId, out IList<PatientTherapyDeviceDataRaw> raws)
        {
            raws = DownloadsOf(patientId).Select(ToRaw).ToList();
            return true;
        }

        /// <summary>
        /// The downloads whose local session range meets [start, end.Date + 1 day + start-of-day hour): end is a therapy day.
        /// </summary>
        public bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws)
        {
            raws = Overlapping(patientId, start, end).Select(ToRaw).ToList();
            return true;
        }

        /// <summary>
        /// The downloads whose local session range meets [start, end.Date + 1 day + start-of-day hour), and the UTC session range of each.
        /// </summary>
        public bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws, ref IList<DownloadDateRange> downloadDateRanges)
        {
            List<DownloadRow> rows = Overlapping(patientId, start, end);
            raws = rows.Select(ToRaw).ToList();
            downloadDateRanges = rows.Select(r => ToUtcRange(r, Database.Current.Patients[patientId].TimeZoneOffset)).ToList();
            return true;
        }

        public void GetAllWaveformChannels(int interactionId, List<uint> sessionIds, ref IDictionary<uint, List<Channel>> channels)
        {
            channels = Database.Current.WaveformChannels
                .Where(w => w.InteractionId == interactionId && sessionIds.Contains(w.SessionId))
                .ToDictionary(w => w.SessionId, w => new List<Channel>(w.Channels));
        }

        /// <summary>
        /// A download's local session range as a UTC DownloadDateRange.
        /// </summary>
        internal static DownloadDateRange ToUtcRange(DownloadRow row, double tzOffset)
        {
            return new DownloadDateRange { StartDate = row.StartRange.ToUTCTime(tzOffset), EndDate = row.EndRange.ToUTCTime(tzOffset) };
        }

        private static IEnumerable<DownloadRow> DownloadsOf(int patientId)
        {
            return Database.Current.Downloads.Values.Where(d => d.PatientId == patientId).OrderBy(d => d.InteractionId);
        }

        private static List<DownloadRow> Overlapping(int patientId, DateTime start, DateTime end)
        {
            PatientRow patient;
            return DownloadsMeeting(patientId, start, end.Date.AddDays(1).AddHours(Database.Current.Patients.TryGetValue(patientId, out patient) ? patient.StartOfDayHour : 0));
        }

        /// <summary>
        /// The patient's downloads whose local session range meets [from, to), by interaction id.
        /// </summary>
        internal static List<DownloadRow> DownloadsMeeting(int patientId, DateTime from, DateTime to)
        {
            return DownloadsOf(patientId).Where(d => d.StartRange < to && d.EndRange >= from).ToList();
        }

        private static PatientTherapyDeviceDataRaw ToRaw(DownloadRow row)
        {
            return new PatientTherapyDeviceDataRaw
            {
                StoredTherapyDataType = row.StoredType,
                PTD = row.PTD,
                DownloadIsSuspect = row.IsSuspect,
                RawTherapyData = row.RawData,
                InteractionID = row.InteractionId,
                TransportType = row.TransportType,
                SerialNumber = row.SerialNumber,
                ModelNumber = row.ModelNumber,
                DeviceFirmwareVersion = row.DeviceFirmwareVersion,
                ModemEncoreID = row.ModemEncoreId
            };
        }
    }
}
