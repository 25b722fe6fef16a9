// Stand-in for the therapy data library: the facts of a summarized session.
using System;
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>The facts of a summarized session.</summary>
    public class SessionInformation
    {
        public uint SessionID { get; set; }

        public Dictionary<string, string> Prescription { get; set; } = new Dictionary<string, string>();

        public DeviceDataSource DataSource { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int MaskOnSeconds { get; set; }

        public int BlowerSeconds { get; set; }
    }
}
