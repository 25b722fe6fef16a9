// Stand-in for the SQL Server database: its tables, as lists and maps of rows held in memory.
using System;
using System.Collections.Generic;
using System.Reflection;
using Encore.DAL.Publisher.Events;
using Encore.DataContainers.Prescription;
using Encore.DataContainers.Security;
using Encore.DeviceManagement.Contract;
using Encore.PatientDeviceMessage.Contract;

namespace Encore.DAL.SqlServer
{
    /// <summary>
    /// The tables of the database, one field each. Rows are replaced, never changed in place.
    /// </summary>
    public class Tables
    {
        public int LastId;

        // Written by the host: other parts of the enterprise system own these rows.
        public Dictionary<int, PatientRow> Patients = new Dictionary<int, PatientRow>();
        public Dictionary<string, User> Users = new Dictionary<string, User>();
        public List<FeatureFlagRow> FeatureFlags = new List<FeatureFlagRow>();
        public List<EntitySettingRow> EntitySettings = new List<EntitySettingRow>();
        public Dictionary<int, DeviceFeatureInfo> DeviceFeatures = new Dictionary<int, DeviceFeatureInfo>();
        public Dictionary<int, MessageInteraction> MessageInteractions = new Dictionary<int, MessageInteraction>();
        public List<ImportEntityRow> ImportEntities = new List<ImportEntityRow>();

        // Written by the services of the library.
        public List<NotificationRow> Notifications = new List<NotificationRow>();
        public List<TherapyDataReceivedEvent> PublishedEvents = new List<TherapyDataReceivedEvent>();
        public Dictionary<int, DeviceRxData> CurrentPrescriptions = new Dictionary<int, DeviceRxData>();

        /// <summary>
        /// A copy whose tables are new collections holding the same rows.
        /// </summary>
        public Tables Copy()
        {
            Tables copy = (Tables)MemberwiseClone();
            foreach (FieldInfo field in typeof(Tables).GetFields())
            {
                if (field.FieldType.IsGenericType)
                {
                    field.SetValue(copy, Activator.CreateInstance(field.FieldType, field.GetValue(this)));
                }
            }
            return copy;
        }
    }
}
