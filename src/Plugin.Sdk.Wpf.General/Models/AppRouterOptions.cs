/*
 * Holds per-window router options. Default leaves KeyDownEvent at the enum's default value, while
 * ModalDialogOptions sets it to Ignore.
 */
using Plugin.Sdk.Wpf.Enums;

namespace Plugin.Sdk.Wpf.Models;

public class AppRouterOptions
{
    #region Fields

    private static readonly AppRouterOptions _defaultOptions = new AppRouterOptions();
    /// <summary>
    /// Every input and message dialog in DialogService shares this one instance.
    /// </summary>
    private static readonly AppRouterOptions _modalDialogOptions = new AppRouterOptions
    {
        KeyDownEvent = KeyDownEventHandle.Ignore
    };
    
    #endregion
    
    #region Properties
    public static AppRouterOptions Default => _defaultOptions;
    public static AppRouterOptions ModalDialogOptions => _modalDialogOptions;

    public KeyDownEventHandle KeyDownEvent { get; set; }

    #endregion
}
