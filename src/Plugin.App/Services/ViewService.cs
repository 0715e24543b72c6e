/*
 * Opens the guest screen dialogs through the dialog service, each one chosen by its view model
 * type.
 */
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.App.Services;

public class ViewService : IViewService
{
    private readonly IDialogService _dialogService;

    public ViewService(IDialogService dialogService)
    {
        _dialogService = dialogService;
    }

    public void ShowGuestScreenConnection()
    {
        _dialogService.ShowDialog<GuestScreenConnectionViewModel>();
    }
    
    public void ShowGuestScreenConfigurator()
    {
        // Unlike the connection dialog, the configurator passes an explicit process attaching mode
        // that follows settings.
        _dialogService.ShowDialog<GuestScreenConfiguratorViewModel>(
            ProcessAttachingType.ProcessAttachingAccordingToSettings,
            null);
    }
}
