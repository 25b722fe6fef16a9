/*
 * Sets up a signed-in user and one patient in Database.Current, imports the smart card image
 * stored next to the executable for that patient, and prints that patient's daily mask-on hours
 * over one month. The thread principal, a user row keyed by the same name and the patient row are
 * all put in place before the import is called with the same patient id.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using Encore.BL.DataParsing;
using Encore.DAL.SqlServer;
using Encore.DataContainers;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Encore.Example
{
    /// <summary>
    /// Does the host's part, imports the smart card image beside it and prints its therapy days.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            const int patientId = 100;
            // The identity name here is the same key as the user row added on the next line.
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity("clinician"), new string[0]);
            Database.Current.Users["clinician"] = new User { WhoAmI = new Person { Id = 1, GUID = Guid.NewGuid() } };
            Database.Current.Patients[patientId] = new PatientRow(patientId, 10, Guid.NewGuid(), 12, -5);

            byte[] card = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "smartcard.txt"));
            int interactionId;
            DeviceDataUploadStatus status = DataStore.InsertSmartCardData(card, patientId, out interactionId);
            Console.WriteLine("Upload status: {0} (interaction {1})", status, interactionId);

            foreach (HealthStats day in SummarizedTherapyDataRetriever.GetHealthStatsForDateRange(patientId, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31)).Values)
            {
                // Dividing the statistic by 3600 turns its seconds into hours, which are printed
                // with two decimals.
                Console.WriteLine("{0:yyyy-MM-dd}  {1:0.00} hours of usage", day.Date, day.GetStatistic(HealthNotificationStatistics.MaskOnDuration) / 3600);
            }
        }
    }
}
