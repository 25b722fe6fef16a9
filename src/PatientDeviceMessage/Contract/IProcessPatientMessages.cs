using System;

namespace Encore.PatientDeviceMessage.Contract
{
    /// <summary>
    /// Changes the delivery of patients' device messages.
    /// </summary>
    public interface IProcessPatientMessages
    {
        void UpdateDueToDeviceClearedPatientMessages(int patientId, DateTime deviceClearDate, string serialNumber, int companyId);
    }
}
