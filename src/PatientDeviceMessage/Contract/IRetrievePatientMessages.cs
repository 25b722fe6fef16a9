namespace Encore.PatientDeviceMessage.Contract
{
    /// <summary>
    /// Reads patients' device messages.
    /// </summary>
    public interface IRetrievePatientMessages
    {
        MessageInteraction GetPatientMessagesInteractionByPatient(int patientId);
    }
}
