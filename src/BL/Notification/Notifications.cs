/*
 * Implements INotifications by adding rows to Database.Current.Notifications, and by replacing a
 * patient row with a copy that has its CMS-achieved flag set.
 */
using System;
using Encore.BL.Interface.Notification;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Notification
{
    /// <summary>
    /// Stores notifications about patients and the patient's CMS-achieved flag.
    /// </summary>
    public class Notifications : INotifications
    {
        public void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationEvent, string data, DateTime? firstDate, DateTime? lastDate, TransportTypes transportSource)
        {
            // Category and type are always TherapyData and DataReceived, whatever event is passed.
            // companyId and transportSource do not reach the row.
            Database.Current.Notifications.Add(new NotificationRow(patientId, NotificationCategory.TherapyData, notificationEvent, NotificationType.DataReceived, data, firstDate, lastDate));
        }

        public void InsertNotfication(PatientNotification notification)
        {
            // The row's patient id comes from notification.Patient.AssociatedPerson.Id, and both
            // dates are left null.
            Database.Current.Notifications.Add(new NotificationRow(notification.Patient.AssociatedPerson.Id, notification.Category, notification.Reason, notification.Type, notification.Data, null, null));
        }

        public void GenerateQuestionnaireNotification(PatientNotification notification)
        {
            // A questionnaire notification is stored exactly like any other notification.
            InsertNotfication(notification);
        }

        public void SetCMSAchievedNotificationRequiredFlag(int patientId)
        {
            Tables tables = Database.Current;
            // The stored row is replaced by a copy in which only CMSAchievedNotificationRequired
            // changes. Every other field keeps its value.
            tables.Patients[patientId] = tables.Patients[patientId] with { CMSAchievedNotificationRequired = true };
        }
    }
}
