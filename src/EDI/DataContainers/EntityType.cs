namespace Encore.EDI.DataContainers
{
    /// <summary>
    /// Kinds of entities a bulk import brings in.
    /// </summary>
    public enum EntityType
    {
        Compliance
    }
}
