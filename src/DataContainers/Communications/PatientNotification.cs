/*
 * Holds one notification's category, reason, type and data. The patient is created in the
 * constructor behind a private setter, so it is never null after construction and callers fill it
 * in rather than replace it.
 */
using Encore.DataContainers.People;

namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// A notification raised for a patient's clinicians.
    /// </summary>
    public class PatientNotification
    {
        public PatientNotification()
        {
            Patient = new Patient();
        }

        public Patient Patient { get; private set; }
        public NotificationCategory Category { get; set; }
        public NotificationEvent Reason { get; set; }
        public NotificationType Type { get; set; }
        public string Data { get; set; }
    }
}
