namespace Encore.DeviceManagement.Contract
{
    /// <summary>
    /// Reads what is known about patients' devices.
    /// </summary>
    public interface IDeviceManagement
    {
        DeviceFeatureInfo GetDeviceFeatureInformation(int companyId, int patientId);
    }
}
