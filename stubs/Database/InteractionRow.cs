// Stand-in for the SQL Server database: a row of the interactions table.
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// An interaction (a download, a questionnaire, a VIC 90 code or a performance check) of a patient.
    /// </summary>
    public record InteractionRow(int Id, Guid Guid, int PatientId, int CompanyId, DateTime Time);
}
