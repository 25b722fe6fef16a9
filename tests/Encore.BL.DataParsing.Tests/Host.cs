using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Encore.DAL.SqlServer;
using Encore.DataContainers.People;
using Encore.DataContainers.Security;

namespace Encore.BL.DataParsing.Tests
{
    /// <summary>
    /// Does the host's part for a test: an empty database, a signed-in user and one patient.
    /// </summary>
    internal static class Host
    {
        public const int PatientId = 100;
        public const int CompanyId = 10;
        public const int StartOfDayHour = 12;
        public const double TimeZoneOffset = -5;
        public const string UserName = "clinician";

        public static readonly Guid PatientGuid = new Guid("11111111-2222-3333-4444-555555555555");
        public static readonly Guid UserGuid = new Guid("99999999-8888-7777-6666-555555555555");

        public static Tables Start()
        {
            Database.Reset();
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity(UserName), new string[0]);
            Tables tables = Database.Current;
            tables.Users[UserName] = new User { WhoAmI = new Person { Id = 7, GUID = UserGuid } };
            tables.Patients[PatientId] = new PatientRow(PatientId, CompanyId, PatientGuid, StartOfDayHour, TimeZoneOffset);
            return tables;
        }

        public static byte[] Ascii(params string[] lines)
        {
            return Encoding.ASCII.GetBytes(string.Join("\n", lines));
        }

        /// <summary>
        /// A smart card with one session a night at 22:00 from the first night on, each of the given mask-on seconds.
        /// </summary>
        public static byte[] Card(DateTime firstNight, params int[] maskOnSeconds)
        {
            List<string> lines = new List<string> { "SC0 SN1001 M500 SleepDevice" };
            for (int i = 0; i < maskOnSeconds.Length; i++)
            {
                lines.Add(CardSession(firstNight.AddDays(i).AddHours(22).ToString("yyyy-MM-dd'T'HH:mm"), maskOnSeconds[i], maskOnSeconds[i]));
            }
            return Ascii(lines.ToArray());
        }

        public static int Import(byte[] card)
        {
            int interactionId;
            DataStore.InsertSmartCardData(card, PatientId, out interactionId);
            return interactionId;
        }

        /// <summary>
        /// A smart card trend session line with its checksum.
        /// </summary>
        public static string CardSession(string start, int maskOnSeconds, int blowerSeconds)
        {
            return string.Format("S {0} {1} {2} {3}", start, maskOnSeconds, blowerSeconds, (maskOnSeconds + blowerSeconds) % 256);
        }
    }
}
