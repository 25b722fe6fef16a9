// Stand-in for the therapy data library: setConfig request encoding and performance-check code decoding.
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers;
using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;

namespace Zentevik.Obtedex.TherapyParsing.Main
{
    /// <summary>Encodes setConfig requests and decodes performance-check codes (10 hex digits, last byte a checksum).</summary>
    public static class DataEncodeDecode
    {
        public static bool EncodeSetConfigRequest(byte udfVersion, byte udfFamilyVersion, byte udfFamilyContentVersion, byte parameter, List<byte> payload, out List<byte> encodedBytes)
        {
            encodedBytes = null;
            if (payload == null)
            {
                return false;
            }
            encodedBytes = new List<byte> { udfVersion, udfFamilyVersion, udfFamilyContentVersion, parameter, (byte)(payload.Count >> 8), (byte)(payload.Count & 0xFF) };
            encodedBytes.AddRange(payload);
            encodedBytes.Add((byte)(encodedBytes.Sum(b => b) % 256));
            return true;
        }

        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<string> obfuscatedCodes)
        {
            return obfuscatedCodes.All(IsTenHexDigits) ? PerformanceCheckVersion.V1_0 : PerformanceCheckVersion.UNKNOWN;
        }

        public static PerformanceCheckCodeRawParseResult DecodeObfuscatedPerformanceCheckCodeRaw(string code, PerformanceCheckVersion version)
        {
            PerformanceCheckCodeRawParseResult result = new PerformanceCheckCodeRawParseResult();
            if (version != PerformanceCheckVersion.V1_0)
            {
                result.Status = "UnknownVersion";
            }
            else if (!IsTenHexDigits(code))
            {
                result.Status = "BadFormat";
            }
            else
            {
                byte[] bytes = Convert.FromHexString(code);
                if ((bytes[0] + bytes[1] + bytes[2] + bytes[3]) % 256 != bytes[4])
                {
                    result.Status = "ChecksumMismatch";
                }
                else
                {
                    result.Successful = true;
                    result.Status = "Success";
                    result.ParsedCode = new PerformanceCheckCodeRaw { RawCode = code, SequenceNumber = bytes[0] };
                }
            }
            return result;
        }

        private static bool IsTenHexDigits(string code)
        {
            return code != null && code.Length == 10 && code.All(Uri.IsHexDigit);
        }
    }
}
