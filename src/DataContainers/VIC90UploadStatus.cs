namespace Encore.DataContainers
{
    /// <summary>
    /// Result of storing a VIC 90 compliance code.
    /// </summary>
    public enum VIC90UploadStatus
    {
        Success,
        ValidationError,
        DataLayerError,
        DeviceBLLError
    }
}
