/*
 * Declares reads of stored device downloads in raw form, by interaction, by patient or by time
 * span. One time-span overload also returns the date ranges of the downloads. It can also look up
 * an interaction's GUID and int pair, and the waveform channels of chosen sessions.
 */
using System;
using System.Collections.Generic;
using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Encore.DAL.Interface.PatientTherapyData
{
    /// <summary>
    /// Reads stored device downloads.
    /// </summary>
    public interface IPTDDataAccess
    {
        KeyValuePair<Guid, int> GetInteractionById(int interactionId);
        bool LoadByInteractionID(int interactionId, out PatientTherapyDeviceDataRaw raw);
        bool LoadByPatientID(int patientId, out IList<PatientTherapyDeviceDataRaw> raws);
        bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws);
        bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws, ref IList<DownloadDateRange> downloadDateRanges);
        /// <summary>
        /// The channel dictionary comes in by ref and is keyed by uint, the same type as the
        /// requested session ids.
        /// </summary>
        void GetAllWaveformChannels(int interactionId, List<uint> sessionIds, ref IDictionary<uint, List<Channel>> channels);
    }
}
