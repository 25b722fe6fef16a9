namespace Encore.DataContainers
{
    /// <summary>
    /// Why a therapy data recalculation was asked for.
    /// </summary>
    public enum RecalculationTypes
    {
        Manual,
        Scheduled
    }
}
