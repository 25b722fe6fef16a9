using Encore.DAL.SqlServer;
using Encore.DeviceManagement.Contract;

namespace Encore.DeviceManagement
{
    /// <summary>
    /// Reads the stored feature information of patients' devices.
    /// </summary>
    public class DeviceManagementService : IDeviceManagement
    {
        public DeviceFeatureInfo GetDeviceFeatureInformation(int companyId, int patientId)
        {
            DeviceFeatureInfo info;
            return Database.Current.DeviceFeatures.TryGetValue(patientId, out info) ? info : null;
        }
    }
}
