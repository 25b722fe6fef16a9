/*
 * Declares a prescription business object that loads by patient id and saves. The save returns
 * validation results and reports two flags through ref parameters. The object can also produce
 * encoded settings for a given transport type.
 */
using System.Collections.Generic;
using Encore.DataContainers.Prescription;
using Encore.MediaController.Common;
using Microsoft.Practices.EnterpriseLibrary.Validation;

namespace Encore.BL.Interface.Prescription
{
    /// <summary>
    /// Loads, saves and encodes a patient's device prescription.
    /// </summary>
    public interface IDeviceRxBO
    {
        void LoadByPatientID(int patientId);
        ValidationResults Save(ref bool internalMessage, ref bool userMessage);
        List<Setting> GetEncodedSettings(bool flag, MCTransportTypes transportType);
    }
}
