namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// Holds the definition type of company and patient settings.
    /// </summary>
    public class EntitySettingDefinition
    {
        /// <summary>
        /// A setting by name, with the value that holds when no company or patient sets it.
        /// </summary>
        public class SettingDefinition
        {
            public SettingDefinition(string name, string defaultValue)
            {
                Name = name;
                DefaultValue = defaultValue;
            }

            public string Name { get; private set; }
            public string DefaultValue { get; private set; }
        }
    }
}
