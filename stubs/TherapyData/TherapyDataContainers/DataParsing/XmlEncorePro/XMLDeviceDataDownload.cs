// Stand-in for the therapy data library: a parsed compliance XML document (EDI_Import).
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.XmlEncorePro
{
    /// <summary>A parsed compliance XML document: device and sessions.</summary>
    public class XMLDeviceDataDownload : IDeviceDataFormat
    {
        public static TransportTypes TransportSource
        {
            get { return TransportTypes.Manual; }
        }

        public string SerialNumber { get; set; }

        public string ModelNumber { get; set; }

        public List<TherapySession> Sessions { get; set; } = new List<TherapySession>();
    }
}
