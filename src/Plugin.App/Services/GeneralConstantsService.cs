using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Константы гостевого экрана.
/// </summary>
public sealed class GeneralConstantsService : IGeneralConstantsService
{
    public string ComponentKey => "guest-screen";

    public string ComponentToken => string.Empty;

    public string ReleaseVersion => typeof(GeneralConstantsService).Assembly.GetName().Version.ToString(3);

#if DEBUG
    // Отладка: облако и Sentry — заглушки на localhost, пользователь плагина — заведённый examples/FrontHost
    public string ReleaseType => "debug";

    public string SentryDsn => "http://public@localhost:5195/1";

    public string? IikoUserPin => "1234";
#else
    public string ReleaseType => "release";

    public string SentryDsn => string.Empty;

    public string? IikoUserPin => null;
#endif

    public int PluginLicenseModuleId => 21016318;
}
