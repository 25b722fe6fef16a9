// Stand-in for the SQL Server database: a row of the patients table.
using System;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A patient: its company, GUID, start-of-day hour and time-zone offset in hours.
    /// </summary>
    public record PatientRow(int Id, int CompanyId, Guid Guid, int StartOfDayHour, double TimeZoneOffset)
    {
        public bool CMSAchievedNotificationRequired { get; init; }
    }
}
