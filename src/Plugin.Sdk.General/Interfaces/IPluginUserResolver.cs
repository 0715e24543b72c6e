namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Гарантирует, что пользователь плагина определён до обращения к оргструктуре.
/// </summary>
public interface IPluginUserResolver
{
    /// <summary>
    /// The SDK default is a no-op resolver, which a plugin can replace.
    /// </summary>
    void EnsureResolved();
}
