namespace Plugin.App.Interfaces;

/// <summary>
/// Экраны плагина.
/// </summary>
public interface IViewService
{
    /// <summary>
    /// Opens the guest connection dialog from its plugins menu button.
    /// </summary>
    void ShowGuestScreenConnection();

    void ShowGuestScreenConfigurator();
}
