/*
 * Holds a device's identity, which is fixed when the object is built, together with its trial
 * counters and capability flags, which stay settable. Several members share names with entries of
 * MCDevicePropertyNames.
 */
namespace Encore.DataContainers
{
    /// <summary>
    /// Trial and capability status reported by a device.
    /// </summary>
    public class DeviceStatusDataContainer
    {
        public DeviceStatusDataContainer(string deviceSN, string modelNumber, string deviceFirmwareVersion)
        {
            DeviceSN = deviceSN;
            ModelNumber = modelNumber;
            DeviceFirmwareVersion = deviceFirmwareVersion;
        }

        /// <summary>
        /// These three have private setters, so only the constructor assigns them.
        /// </summary>
        public string DeviceSN { get; private set; }
        public string ModelNumber { get; private set; }
        public string DeviceFirmwareVersion { get; private set; }
        /// <summary>
        /// Counters start at 0 and flags at false until a caller sets them.
        /// </summary>
        public int TotalAutoIQTrialDays { get; set; }
        public int AutoTrialRxDaysIssued { get; set; }
        public int AutoTrialRxDaysUsed { get; set; }
        public bool IsInCPAPCheckMode { get; set; }
        public bool IsInAutoTrialMode { get; set; }
        public bool ContinuousTherapyHoursAchieved { get; set; }
        public bool MinimumTherapyHoursAchieved { get; set; }
        public bool AutoBiLevelTrialCapable { get; set; }
        public bool BiLevelTrialCapable { get; set; }
        public bool AutoTrialCapable { get; set; }
        public bool CPAPCheckCapable { get; set; }
        public bool GPAPCapable { get; set; }
    }
}
