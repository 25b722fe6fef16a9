// Stand-in for the therapy data library: a device diagnostic (a D line of a UDF log).
using System;

namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>A diagnostic event reported by the device.</summary>
    public class DeviceDiagnostic
    {
        public DeviceDiagnosticCategory Category { get; set; }

        public int Code { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
