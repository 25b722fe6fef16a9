namespace Encore.DataContainers
{
    /// <summary>
    /// Event that caused a patient notification.
    /// </summary>
    public enum NotificationEvent
    {
        DataReceived,
        PatientRxModified
    }
}
