// Stand-in for the therapy data library: the severities of parser validation results.
namespace Zentevik.Obtedex.TherapyDataContainers
{
    /// <summary>Severity of a parser validation result, used as its tag.</summary>
    public enum ParserValidationResultSeverity
    {
        Fatal,
        Error
    }
}
