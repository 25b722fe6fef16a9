namespace Encore.DataContainers
{
    /// <summary>
    /// Outcome of the search for the best 30 days of compliance.
    /// </summary>
    public enum Best30in90ReturnCode
    {
        Ok,
        NoHealthStatsData,
        LookBackInvalidRange,
        NoData,
        NotEnoughDays,
        InsufficientHours
    }
}
