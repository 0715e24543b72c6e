using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs;

/// <summary>
/// Основа диалогов: экран AppRouter, в котором показан диалог, и закрытие его окна
/// </summary>
public abstract class DialogViewModelBase : ReactiveObject, IRoutableViewModel
{
    protected DialogViewModelBase(IScreen screen)
    {
        HostScreen = screen;
    }

    /// <summary>
    /// The type name serves as the route segment, so each dialog type has its own segment.
    /// </summary>
    public string UrlPathSegment => GetType().Name;

    public IScreen HostScreen { get; }

    /// <summary>
    /// Окно, в котором показан диалог
    /// </summary>
    protected AppRouter DialogWindow => ((AppRouterScreen)HostScreen).View;

    /// <summary>
    /// Закрыть окно диалога: ShowDialog вернёт управление
    /// </summary>
    protected void Close() => DialogWindow.Close();

    /// <summary>
    /// Текст, обрезанный до maxLength символов
    /// </summary>
    protected static string Cut(string text, int maxLength)
        => text.Length > maxLength ? text.Substring(0, maxLength) : text;
}
