// Stand-in for the therapy data library: the kinds of UDF parser error.
namespace Zentevik.Obtedex.TherapyDataContainers.Exception
{
    /// <summary>Kind of UDF parser error, used as the key of a validation result.</summary>
    public enum UDFParserErrorType
    {
        GeneralDataMisalignment,
        ParserExceptionOccurred,
        InvalidPacket
    }
}
