namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// One setting of a prescription.
    /// </summary>
    public class DeviceRxSetting
    {
        public object CurrentValue { get; set; }
    }
}
