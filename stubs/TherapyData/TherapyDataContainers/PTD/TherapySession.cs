// Stand-in for the therapy data library: one therapy session.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>A therapy session; it ends max(MaskOnSeconds, BlowerSeconds) seconds after StartTime.</summary>
    public class TherapySession
    {
        public uint SessionID { get; set; }

        public DateTime StartTime { get; set; }

        public int MaskOnSeconds { get; set; }

        public int BlowerSeconds { get; set; }

        public DeviceDataSource DataSource { get; set; }

        public Dictionary<string, string> Prescription { get; set; } = new Dictionary<string, string>();

        public bool HasPeriodicData { get; set; }

        public DateTime EndTime
        {
            get { return StartTime.AddSeconds(Math.Max(MaskOnSeconds, BlowerSeconds)); }
        }
    }
}
