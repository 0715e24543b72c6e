/*
 * Reads the UI texts once from the configuration and prepares a fixed QR image and loyalty text
 * for the connection dialog, plus a command that closes it.
 */
using System.Reactive;
using System.Windows.Media.Imaging;
using Plugin.App.Helpers;
using Plugin.App.Models.Config;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Dialogs;
using ReactiveUI;

namespace Plugin.App.Wpf.ViewModels;

/// <summary>
/// Подключение гостя: QR-код анонимной лояльности и текст к нему.
/// </summary>
public class GuestScreenConnectionViewModel : DialogViewModelBase
{
    public GuestScreenConnectionViewModel(IScreen screen, RemoteConfigurationService<GuestScreenConfig> configurationService) : base(screen)
    {
        var uiConstants = configurationService.Get().UiConstants;
        // Null, empty or whitespace QR data gives a null image without calling the generator; for
        // example "  " yields null.
        QrCode = string.IsNullOrWhiteSpace(uiConstants.AnonymousQrData) ? null : QrCodeHelper.GenerateQrCode(uiConstants.AnonymousQrData);
        LoyaltyText = uiConstants.AnonymousLoyaltyText;
        CloseCommand = ReactiveCommand.Create(Close);
    }

    public BitmapImage? QrCode { get; }

    public string? LoyaltyText { get; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }
}
