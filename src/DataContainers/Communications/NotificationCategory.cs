namespace Encore.DataContainers.Communications
{
    /// <summary>
    /// Area a patient notification belongs to.
    /// </summary>
    public enum NotificationCategory
    {
        Rx,
        TherapyData
    }
}
