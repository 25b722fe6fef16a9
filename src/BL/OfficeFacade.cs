using Encore.DataContainers;

namespace Encore.BL
{
    /// <summary>
    /// Reads the time zone of the office that treats a patient, which the patient's record carries.
    /// </summary>
    public class OfficeFacade
    {
        public static OfficeFacade Factory()
        {
            return new OfficeFacade();
        }

        public EncoreTimeZone GetTzOffsetByPatient(int patientId)
        {
            return PatientFacade.Factory().GetPatientTimeZone(patientId);
        }
    }
}
