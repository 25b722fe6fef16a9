/*
 * Pairs a setting definition with the string value in effect and converts that string to a typed
 * value on request.
 */
using System;
using System.Globalization;

namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// The value of one setting in effect.
    /// </summary>
    public class EntitySetting
    {
        public EntitySetting(EntitySettingDefinition.SettingDefinition definition, string value)
        {
            Definition = definition;
            Value = value;
        }

        public EntitySettingDefinition.SettingDefinition Definition { get; private set; }
        public string Value { get; private set; }

        public T GetValue<T>()
        {
            // Converts with the invariant culture. For example, "4" read as int gives 4 and
            // "false" read as bool gives false. A string that cannot convert throws.
            return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
