// Stand-in for the therapy data library: parsing of a performance-check code into its fields.
using System;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
using Zentevik.Obtedex.TherapyParsing.Main;

namespace Zentevik.Obtedex.TherapyParsing.PerformanceCheck
{
    /// <summary>Parses a performance-check code into its sequence number and three measurement bytes.</summary>
    public static class PerformanceCheckCodeParser
    {
        public static PerformanceCheckCodeParseResult ParsePerformanceCheckCodeBlock(string rawCode, PerformanceCheckVersion version)
        {
            PerformanceCheckCodeParseResult result = new PerformanceCheckCodeParseResult();
            if (DataEncodeDecode.DecodeObfuscatedPerformanceCheckCodeRaw(rawCode, version).Successful)
            {
                byte[] bytes = Convert.FromHexString(rawCode);
                result.Successful = true;
                result.ParsedCode = new PerformanceCheckBase
                {
                    SequenceNumber = bytes[0],
                    Measurement1 = bytes[1],
                    Measurement2 = bytes[2],
                    Measurement3 = bytes[3]
                };
            }
            return result;
        }
    }
}
