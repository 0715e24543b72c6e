/*
 * Ties the guest screen configuration type to RemoteConfigurationService, passes every dependency
 * straight to the base constructor and supplies the default configuration.
 */
using LazyCache;
using Plugin.App.Models.Config;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.App.Services;

/// <summary>
/// Конфигурация гостевого экрана: локальный файл и облако.
/// </summary>
public sealed class GuestScreenConfigurationService : RemoteConfigurationService<GuestScreenConfig>
{
    public GuestScreenConfigurationService(ITerminalService terminalService, GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
        : base(terminalService, generalTerminal, appCache, logger)
    {
    }

    /// <summary>
    /// Only three greeting texts are filled; the queue and loyalty settings stay new and empty, so
    /// loyalty is off and, with no QR data, the connection dialog shows no code.
    /// </summary>
    protected override GuestScreenConfig GetDefaultConfig() => new()
    {
        UiConstants =
        {
            AnonymousGreetingText = "Добро пожаловать!",
            AnonymousLoyaltyText = "Отсканируйте QR-код, чтобы копить бонусы",
            ClientGreetingMessage = "Здравствуйте!"
        }
    };
}
