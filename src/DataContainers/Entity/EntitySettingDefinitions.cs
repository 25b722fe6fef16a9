/*
 * Declares the settings the library reads, each with a name and a string default. AppConfigFacade
 * uses that default when neither the patient nor the company has a row. OneAsMany wraps a single
 * definition in the array that the facade's method takes.
 */
namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The settings that this library reads.
    /// </summary>
    public static class EntitySettingDefinitions
    {
        /// <summary>
        /// Defaults are stored as strings. Read through EntitySetting.GetValue&lt;int&gt;, the "4"
        /// here gives 4.
        /// </summary>
        public static readonly EntitySettingDefinition.SettingDefinition MinimumUsageHours = new EntitySettingDefinition.SettingDefinition("MinimumUsageHours", "4");
        public static readonly EntitySettingDefinition.SettingDefinition MinHoursPerDay = new EntitySettingDefinition.SettingDefinition("MinHoursPerDay", "4");
        public static readonly EntitySettingDefinition.SettingDefinition MaximumUsageDays = new EntitySettingDefinition.SettingDefinition("MaximumUsageDays", "30");
        public static readonly EntitySettingDefinition.SettingDefinition BaseDaysCompliance = new EntitySettingDefinition.SettingDefinition("BaseDaysCompliance", "30");
        public static readonly EntitySettingDefinition.SettingDefinition NotificationFlagDownloadRxChange = new EntitySettingDefinition.SettingDefinition("NotificationFlagDownloadRxChange", "false");

        public static EntitySettingDefinition.SettingDefinition[] OneAsMany(EntitySettingDefinition.SettingDefinition definition)
        {
            return new EntitySettingDefinition.SettingDefinition[] { definition };
        }
    }
}
