using System.Collections.Generic;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The settings in effect for one entity, keyed by definition name.
    /// </summary>
    public class EntitySettings : IEntitySettings
    {
        private readonly Dictionary<string, EntitySetting> settings = new Dictionary<string, EntitySetting>();

        public void Add(EntitySetting setting)
        {
            settings[setting.Definition.Name] = setting;
        }

        public EntitySetting GetSettingByDefinition(EntitySettingDefinition.SettingDefinition definition)
        {
            return settings[definition.Name];
        }
    }
}
