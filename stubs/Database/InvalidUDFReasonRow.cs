// Stand-in for the SQL Server database: a row of the invalid UDF download reasons table.
using Zentevik.Obtedex.TherapyDataContainers.Exception;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// One parser error of a stored invalid UDF download.
    /// </summary>
    public record InvalidUDFReasonRow(int InvalidUDFDownloadId, UDFParserErrorType Error);
}
