using System.Collections.Generic;
using System.Linq;
using System.Text;
using Encore.BL.Infrastructure;
using Encore.BL.Interface.Prescription;
using Encore.DAL.SqlServer;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Prescription
{
    /// <summary>
    /// Loads, validates, stores and encodes a patient's current device prescription.
    /// </summary>
    public class DeviceRxBO : BusinessLogicObject<DeviceRxData>, IDeviceRxBO
    {
        public void LoadByPatientID(int patientId)
        {
            DeviceRxData rx;
            Data = Database.Current.CurrentPrescriptions.TryGetValue(patientId, out rx) ? rx : null;
        }

        /// <summary>
        /// Stores Data as its patient's current prescription when it has a patient and settings, each with a value.
        /// </summary>
        public ValidationResults Save(ref bool internalMessage, ref bool userMessage)
        {
            ValidationResults results = new ValidationResults();
            if (Data == null || Data.PatientID <= 0)
            {
                results.AddResult(new ValidationResult("The prescription has no patient.", Data, "DeviceRx_NoPatient", "Error", null));
            }
            else if (Data.DeviceRxSettings.Count == 0 || Data.DeviceRxSettings.Any(g => g.Count == 0 || g.Values.Any(s => s.CurrentValue == null)))
            {
                results.AddResult(new ValidationResult("The prescription has no settings or a setting without a value.", Data, "DeviceRx_MissingSetting", "Error", null));
            }
            else
            {
                Database.Current.CurrentPrescriptions[Data.PatientID] = Data;
            }
            return results;
        }

        /// <summary>
        /// Encodes each settings group of Data as one Setting, the group's index being its setting type:
        /// the ASCII text "name=value;" of each setting, in name order.
        /// </summary>
        public List<Setting> GetEncodedSettings(bool flag, MCTransportTypes transportType)
        {
            List<Setting> settings = new List<Setting>();
            for (int i = 0; i < Data.DeviceRxSettings.Count; i++)
            {
                string text = string.Concat(Data.DeviceRxSettings[i].OrderBy(s => s.Key).Select(s => s.Key + "=" + s.Value.CurrentValue + ";"));
                settings.Add(new Setting { Type = (MediaControllerSettingType)i, Value = Encoding.ASCII.GetBytes(text) });
            }
            return settings;
        }
    }
}
