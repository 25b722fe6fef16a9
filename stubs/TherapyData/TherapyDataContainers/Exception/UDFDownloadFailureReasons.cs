// Stand-in for the therapy data library: the reasons a UDF download failed.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Why a UDF download failed.</summary>
    public enum UDFDownloadFailureReasons
    {
        NULL,
        GeneralDataMisalignment,
        DataProcessingError,
        GaugeTestInformationPresent
    }
}
