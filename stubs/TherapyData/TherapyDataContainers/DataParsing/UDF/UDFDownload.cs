// Stand-in for the therapy data library: a parsed UDF device log (header UDF).
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD.Periodic;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF
{
    /// <summary>A parsed UDF device log: its packets (lines) and what the valid ones hold.</summary>
    public class UDFDownload : IDeviceDataFormat
    {
        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public List<byte[]> ValidPackets { get; set; } = new List<byte[]>();

        public List<byte[]> InvalidPackets { get; set; } = new List<byte[]>();

        public List<TherapySession> Sessions { get; set; } = new List<TherapySession>();

        public Dictionary<uint, List<Channel>> ChannelSets { get; set; } = new Dictionary<uint, List<Channel>>();

        public List<DeviceDiagnostic> DeviceDiagnostics { get; set; } = new List<DeviceDiagnostic>();

        public int UDFSessionCount { get; set; }
    }
}
