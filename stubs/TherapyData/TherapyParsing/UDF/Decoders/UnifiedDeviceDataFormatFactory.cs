// Stand-in for the therapy data library: the UDF decoder factory for one UDF version.
namespace Zentevik.Obtedex.TherapyParsing.UDF.Decoders
{
    /// <summary>UDF decoder factory; it keeps the UDF version it was made for (null when unknown).</summary>
    public class UnifiedDeviceDataFormatFactory
    {
        public UnifiedDeviceDataFormatFactory(byte? udfVersion)
        {
            UdfVersion = udfVersion;
        }

        public byte? UdfVersion { get; }
    }
}
