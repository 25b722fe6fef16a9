// Stand-in for the therapy data library: the setConfig parameters of UDF version 3.
namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv3
{
    /// <summary>Parameter byte of a UDF setConfig request.</summary>
    public enum XpapFC6ConfigurationParameters
    {
        PatientSelectableComfortSettings = 1,
        AHIReset = 2
    }
}
