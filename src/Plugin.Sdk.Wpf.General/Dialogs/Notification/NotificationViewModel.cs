/*
 * One-button message dialog: the texts are fixed at construction, and the button only closes the
 * window without returning anything to the caller.
 */
using System.Reactive;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Notification;

/// <summary>
/// Сообщение с одной кнопкой, закрывающей окно
/// </summary>
public class NotificationViewModel : DialogViewModelBase
{
    public NotificationViewModel(IScreen screen, string title, string description, string continueButtonText) : base(screen)
    {
        Title = title;
        Description = description;
        ContinueButtonText = continueButtonText;

        // Close goes through the base class to the AppRouter window that hosts this screen.
        ContinueCommand = ReactiveCommand.Create(Close);
    }

    public string Title { get; }

    public string Description { get; }

    public string ContinueButtonText { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
}
