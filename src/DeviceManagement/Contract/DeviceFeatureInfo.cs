namespace Encore.DeviceManagement.Contract
{
    /// <summary>
    /// The UDF versions a patient's device speaks.
    /// </summary>
    public class DeviceFeatureInfo
    {
        public byte UDFVersion { get; set; }
        public byte UDFFamilyVersion { get; set; }
        public byte UDFFamilyContentVersion { get; set; }
    }
}
