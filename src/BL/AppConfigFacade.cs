/*
 * Resolves each requested setting for one patient. It first looks for a row tied to that patient,
 * then for a company row with no patient, and otherwise uses the definition's default. Values are
 * kept as strings.
 */
using System.Linq;
using Encore.DAL.SqlServer;
using Encore.DataContainers.Entity;

namespace Encore.BL
{
    /// <summary>
    /// Reads the settings in effect: the patient's value, else the company's, else the default.
    /// </summary>
    public class AppConfigFacade
    {
        public static AppConfigFacade Factory()
        {
            return new AppConfigFacade();
        }

        public IEntitySettings GetEntitySettingsInEffectForPatient(EntitySettingDefinition.SettingDefinition[] definitions, int patientId)
        {
            Tables tables = Database.Current;
            int companyId = tables.Patients[patientId].CompanyId;
            EntitySettings settings = new EntitySettings();
            foreach (EntitySettingDefinition.SettingDefinition definition in definitions)
            {
                // If several rows match, FirstOrDefault takes the first one in table order. A
                // patient row always wins over a company row.
                EntitySettingRow row = tables.EntitySettings.FirstOrDefault(s => s.Name == definition.Name && s.PatientId == patientId)
                    ?? tables.EntitySettings.FirstOrDefault(s => s.Name == definition.Name && s.PatientId == null && s.CompanyId == companyId);
                // Every definition adds exactly one setting, so no requested name is missing from
                // the result.
                settings.Add(new EntitySetting(definition, row == null ? definition.DefaultValue : row.Value));
            }
            return settings;
        }
    }
}
