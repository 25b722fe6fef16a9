// Stand-in for the SQL Server database: a row of the device diagnostics table.
using System;
using Zentevik.Obtedex.TherapyDataContainers;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A diagnostic event that a device reported in a download.
    /// </summary>
    public record DeviceDiagnosticRow(int InteractionId, int PatientId, string SerialNumber, DeviceDiagnosticCategory Category, int Code, DateTime Timestamp);
}
