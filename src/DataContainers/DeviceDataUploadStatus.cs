namespace Encore.DataContainers
{
    /// <summary>
    /// Result of a device data upload.
    /// </summary>
    public enum DeviceDataUploadStatus
    {
        Error,
        ErrorCantMatchPatient,
        ErrorSomeAreCorruptedOrMissingData,
        ErrorClearedAndAllDataCorrupted,
        Successful,
        SuccessfulWithTherapyData,
        SuccessfulWithNoData
    }
}
