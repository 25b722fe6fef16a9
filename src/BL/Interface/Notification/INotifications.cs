/*
 * Declares the notification operations the business logic calls. These cover event-driven
 * notifications with an optional date span and a transport source, inserting a prepared
 * notification or questionnaire notification, and setting a patient's CMS-achieved flag.
 */
using System;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Encore.BL.Interface.Notification
{
    /// <summary>
    /// Raises notifications about patients.
    /// </summary>
    public interface INotifications
    {
        void GenerateNotifications(int companyId, int patientId, NotificationEvent notificationEvent, string data, DateTime? firstDate, DateTime? lastDate, TransportTypes transportSource);
        void InsertNotfication(PatientNotification notification);
        void GenerateQuestionnaireNotification(PatientNotification notification);
        void SetCMSAchievedNotificationRequiredFlag(int patientId);
    }
}
