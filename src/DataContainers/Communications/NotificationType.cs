namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// What a patient notification reports.
    /// </summary>
    public enum NotificationType
    {
        DataReceived,
        PrescriptionModified,
        FosqModified,
        ShortFosqModified
    }
}
