// Stand-in for the SQL Server database: a row of the patient notifications table.
using System;
using Encore.DataContainers;
using Encore.DataContainers.Communications;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// A stored patient notification.
    /// </summary>
    public record NotificationRow(int PatientId, NotificationCategory Category, NotificationEvent Reason, NotificationType Type, string Data, DateTime? FirstDate, DateTime? LastDate);
}
