// Stand-in for the therapy data library: the kinds of stored download data.
namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>What the stored bytes of a download are.</summary>
    public enum StoredTherapyDataTypes
    {
        plainTherapyData,
        smartCardCDB,
        udfSessionSettings,
        xmlCompliance
    }
}
