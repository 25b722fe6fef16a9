// Stand-in for the therapy data library: the sessions of a download.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>The sessions of a download, kept in start order.</summary>
    public class TherapySessions : IEnumerable<TherapySession>
    {
        public SortedList<DateTime, TherapySession> Sessions { get; set; } = new SortedList<DateTime, TherapySession>();

        public int Count
        {
            get { return Sessions.Count; }
        }

        public void Add(TherapySession session)
        {
            Sessions.Add(session.StartTime, session);
        }

        public IEnumerator<TherapySession> GetEnumerator()
        {
            return Sessions.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
