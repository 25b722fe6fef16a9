// Stand-in for the therapy data library: a parsed smart card image (header SC0).
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardBlocks;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard.SmartCardCDBlocks;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard
{
    /// <summary>A parsed smart card: user id block, compliance data block and questionnaires.</summary>
    public class SmartCardTypeZero : IDeviceDataFormat
    {
        public CDBBase CDB { get; set; }

        public UserIDBlock UIDB { get; set; }

        public List<QuestionnaireData> Questionnaires { get; set; } = new List<QuestionnaireData>();
    }
}
