/*
 * Dialog view model that copies five settings from the configuration into editable properties. On
 * save it writes them back into the same configuration object, saves it through the configuration
 * service and closes the dialog; cancel only closes. The object returned by Get is read once in
 * the constructor and captured by the save command.
 */
using System.Reactive;
using Plugin.App.Models.Config;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Dialogs;
using ReactiveUI;

namespace Plugin.App.Wpf.ViewModels;

/// <summary>
/// Настройка гостевого экрана: лояльность и тексты; сохраняется в локальный файл и облако.
/// </summary>
public class GuestScreenConfiguratorViewModel : DialogViewModelBase
{
    public GuestScreenConfiguratorViewModel(IScreen screen, RemoteConfigurationService<GuestScreenConfig> configurationService) : base(screen)
    {
        // The save command captures this instance and writes the edited values into it before
        // Save, so only these five fields change and everything else in it is saved as it was
        // read.
        var config = configurationService.Get();
        LoyaltyEnabled = config.LoyaltySettings.LoyaltyEnabled;
        AnonymousGreetingText = config.UiConstants.AnonymousGreetingText;
        AnonymousQrData = config.UiConstants.AnonymousQrData;
        AnonymousLoyaltyText = config.UiConstants.AnonymousLoyaltyText;
        ClientGreetingMessage = config.UiConstants.ClientGreetingMessage;

        // Values reach the configuration only here; until then the properties are separate copies,
        // so cancelling leaves the configuration object as it was.
        SaveCommand = ReactiveCommand.Create(() =>
        {
            config.LoyaltySettings.LoyaltyEnabled = LoyaltyEnabled;
            config.UiConstants.AnonymousGreetingText = AnonymousGreetingText;
            config.UiConstants.AnonymousQrData = AnonymousQrData;
            config.UiConstants.AnonymousLoyaltyText = AnonymousLoyaltyText;
            config.UiConstants.ClientGreetingMessage = ClientGreetingMessage;
            configurationService.Save(config);
            Close();
        });
        // Cancel shares Close with save but skips the copy-back and Save.
        CancelCommand = ReactiveCommand.Create(Close);
    }

    public bool LoyaltyEnabled { get; set; }

    public string? AnonymousGreetingText { get; set; }

    public string? AnonymousQrData { get; set; }

    public string? AnonymousLoyaltyText { get; set; }

    public string? ClientGreetingMessage { get; set; }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
}
