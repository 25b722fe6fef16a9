/*
 * Gives thin reads of one patient's row in Database.Current: the start-of-day hour, the time zone
 * offset wrapped in an EncoreTimeZone, and the company id. Factory returns a new, stateless
 * instance on each call.
 */
using Encore.DAL.SqlServer;
using Encore.DataContainers;

namespace Encore.BL
{
    /// <summary>
    /// Reads a patient's company and day settings.
    /// </summary>
    public class PatientFacade
    {
        public static PatientFacade Factory()
        {
            return new PatientFacade();
        }

        public int GetPatientStartOfDayHour(int patientId)
        {
            return Database.Current.Patients[patientId].StartOfDayHour;
        }

        public EncoreTimeZone GetPatientTimeZone(int patientId)
        {
            return new EncoreTimeZone { TimeZoneOffset = Database.Current.Patients[patientId].TimeZoneOffset };
        }

        public int GetPatientCompanyId(int patientId)
        {
            return Database.Current.Patients[patientId].CompanyId;
        }
    }
}
