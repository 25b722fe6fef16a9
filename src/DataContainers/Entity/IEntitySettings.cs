namespace Encore.DataContainers.Entity
{
    /// <summary>
    /// A set of settings in effect, looked up by definition.
    /// </summary>
    public interface IEntitySettings
    {
        EntitySetting GetSettingByDefinition(EntitySettingDefinition.SettingDefinition definition);
    }
}
