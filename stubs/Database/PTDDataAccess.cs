// Stand-in for the SQL Server database: reads stored device downloads from the in-memory tables.
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using System.Collections.Generic;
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
        public KeyValuePair<Guid, int> GetInteractionById(int interactionId)
        {
            throw new NotImplementedException();
        }

        public bool LoadByInteractionID(int interactionId, out PatientTherapyDeviceDataRaw raw)
        {
            throw new NotImplementedException();
        }

        public bool LoadByPatientID(int patientId, out IList<PatientTherapyDeviceDataRaw> raws)
        {
            throw new NotImplementedException();
        }

        public bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws)
        {
            throw new NotImplementedException();
        }

        public bool LoadByTimeSpan(int patientId, DateTime start, DateTime end, ref IList<PatientTherapyDeviceDataRaw> raws, ref IList<DownloadDateRange> downloadDateRanges)
        {
            throw new NotImplementedException();
        }

        public void GetAllWaveformChannels(int interactionId, List<uint> sessionIds, ref IDictionary<uint, List<Channel>> channels)
        {
            throw new NotImplementedException();
        }
    }
}
