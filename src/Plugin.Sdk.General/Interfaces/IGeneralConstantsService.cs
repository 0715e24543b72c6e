namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Общие константы плагина.
/// </summary>
public interface IGeneralConstantsService
{
    /// <summary>
    /// Ключ компонента (название плагина).
    /// </summary>
    string ComponentKey { get; }

    /// <summary>
    /// Used as the Keycloak client password, with ComponentKey as the login.
    /// </summary>
    string ComponentToken { get; }

    /// <summary>
    /// Sent together with ReleaseType as the "&lt;ReleaseVersion&gt;-&lt;ReleaseType&gt;" version
    /// attribute.
    /// </summary>
    string ReleaseVersion { get; }

    /// <summary>
    /// Тип сборки: release, debug, debugdev.
    /// </summary>
    string ReleaseType { get; }

    string SentryDsn { get; }

    /// <summary>
    /// PIN пользователя плагина в iiko; null — используется значение по умолчанию.
    /// </summary>
    string? IikoUserPin { get; }

    /// <summary>
    /// Идентификатор модуля лицензии плагина.
    /// </summary>
    int PluginLicenseModuleId { get; }
}
