// Stand-in for the therapy data library: summarization of therapy device data into therapy days.
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapySummarization.Main
{
    /// <summary>Groups sessions into therapy days (start shifted back by the start-of-day hour); session times are local, so tzOffset is not used.</summary>
    public static class TherapyDataSummarization
    {
        public static SummarizationReturnStatus Summarize(double tzOffset, int startOfDayHour, PatientTherapyDeviceData ptd)
        {
            return Summarize(startOfDayHour, new List<PatientTherapyDeviceData> { ptd });
        }

        public static SummarizationReturnStatus Summarize(double tzOffset, int startOfDayHour, IList<PatientTherapyDeviceData> ptds)
        {
            return Summarize(startOfDayHour, ptds);
        }

        public static SummarizationReturnStatus Summarize(double tzOffset, int startOfDayHour, IList<PatientTherapyDeviceData> newPtds, IList<PatientTherapyDeviceData> existingPtds)
        {
            HashSet<DateTime> storedStarts = new HashSet<DateTime>(existingPtds.SelectMany(p => p.Sessions).Select(s => s.StartTime));
            foreach (PatientTherapyDeviceData ptd in newPtds)
            {
                ptd.IsDuplicateData = ptd.Sessions.Count > 0 && ptd.Sessions.All(s => storedStarts.Contains(s.StartTime));
            }
            return Summarize(startOfDayHour, newPtds.Concat(existingPtds));
        }

        private static SummarizationReturnStatus Summarize(int startOfDayHour, IEnumerable<PatientTherapyDeviceData> ptds)
        {
            PatientSummarizedTherapyDataV4 pstd = new PatientSummarizedTherapyDataV4();
            SummarizationReturnStatus result = new SummarizationReturnStatus { Status = PTDSummarizationStatus.Success, PSTD = pstd };
            foreach (PatientTherapyDeviceData ptd in ptds)
            {
                foreach (TherapySession session in ptd.Sessions)
                {
                    if (pstd.SummarizedSessions.ContainsKey(session.StartTime))
                    {
                        continue;
                    }
                    SessionInformation information = new SessionInformation
                    {
                        SessionID = session.SessionID,
                        Prescription = new Dictionary<string, string>(session.Prescription),
                        DataSource = session.DataSource,
                        StartTime = session.StartTime,
                        EndTime = session.EndTime,
                        MaskOnSeconds = session.MaskOnSeconds,
                        BlowerSeconds = session.BlowerSeconds
                    };
                    pstd.SummarizedSessions.Add(session.StartTime, new SummarizedSession { Information = information, Suspect = ptd.IsSuspectData });
                }
            }

            foreach (SummarizedSession session in pstd.SummarizedSessions.Values)
            {
                DateTime therapyDay = session.Information.StartTime.AddHours(-startOfDayHour).Date;
                SummarizedDay day;
                if (!pstd.SummarizedDays.TryGetValue(therapyDay, out day))
                {
                    day = new SummarizedDay { Day = therapyDay };
                    pstd.SummarizedDays.Add(therapyDay, day);
                }
                day.IntersectingSessions.Add((uint)day.IntersectingSessions.Count + 1, new DaySessionInfo { SessionInfo = session.Information });
                if (session.Suspect)
                {
                    day.Suspect = true;
                    if (!result.SuspectData.Contains(therapyDay))
                    {
                        result.SuspectData.Add(therapyDay);
                    }
                }
            }
            return result;
        }
    }
}
