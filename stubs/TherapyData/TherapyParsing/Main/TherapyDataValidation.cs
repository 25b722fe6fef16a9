// Stand-in for the therapy data library: validation of parsed downloads and therapy device data.
using System;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Validates parsed downloads (Fatal/Error tagged results) and therapy device data.</summary>
    public static class TherapyDataValidation
    {
        public static ValidationResults ValidateIDeviceDataFormat(IDeviceDataFormat data)
        {
            ValidationResults results = new ValidationResults();
            SmartCardTypeZero card = data as SmartCardTypeZero;
            UDFDownload udf = data as UDFDownload;
            if (card != null && card.CDB.TrendSessions.Count > 0 && card.CDB.TrendSessions.All(s => s.ErrorStatus != SessionErrorStatus.None))
            {
                results.AddResult(new ValidationResult("No session on the smart card is valid.", null,
                    InvalidSmartcardFormatException.SmartCardDownloadFailureReasons.AllDataCorrupted.ToString(),
                    ParserValidationResultSeverity.Fatal.ToString(), null));
            }
            if (udf != null)
            {
                foreach (byte[] packet in udf.InvalidPackets)
                {
                    string line = Encoding.ASCII.GetString(packet);
                    results.AddResult(new ValidationResult("Invalid packet: " + line, line,
                        UDFParserErrorType.InvalidPacket.ToString(), ParserValidationResultSeverity.Error.ToString(), null));
                }
            }
            return results;
        }

        public static bool HasFatalParsingErrors(ValidationResults results)
        {
            return results.Any(r => r.Tag == ParserValidationResultSeverity.Fatal.ToString());
        }

        public static ValidationResults ValidateTherapyDeviceData(PatientTherapyDeviceData ptd)
        {
            ValidationResults results = new ValidationResults();
            foreach (TherapySession session in ptd.Sessions)
            {
                if (Math.Max(session.MaskOnSeconds, session.BlowerSeconds) > 24 * 60 * 60)
                {
                    results.AddResult(new ValidationResult("Session " + session.SessionID + " is longer than 24 hours.", session, null,
                        ParserValidationResultSeverity.Error.ToString(), null));
                }
            }
            return results;
        }
    }
}
