namespace Encore.DataContainers
{
    /// <summary>
    /// Result of a therapy data recalculation.
    /// </summary>
    public enum RecalculationErrorStatus
    {
        None,
        NoDataToRecalculate,
        Deadlock,
        UnexpectedInternalError,
        UnexpectedInternalAggregationError
    }
}
