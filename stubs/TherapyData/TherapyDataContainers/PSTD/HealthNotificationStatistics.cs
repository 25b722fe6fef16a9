// Stand-in for the therapy data library: the statistics kept per therapy day.
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>A statistic of a therapy day, in seconds.</summary>
    public enum HealthNotificationStatistics
    {
        MaskOnBlowerSessionDuration,
        MaskOnDuration,
        BlowerOnDurationInSeconds,
        ConnectTimeDurationInSeconds
    }
}
