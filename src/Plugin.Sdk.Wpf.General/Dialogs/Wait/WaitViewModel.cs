/*
 * Wait dialog that checks isComplete every PollInterval on the UI scheduler. The first true result
 * calls onComplete and closes the window; Cancel stops the polling, calls onCancel and closes.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Wait;

/// <summary>
/// Ожидание: опрашивает isComplete, по готовности вызывает onComplete, по кнопке отмены — onCancel; затем окно закрывается
/// </summary>
public class WaitViewModel : DialogViewModelBase
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);

    /// <summary>
    /// The polling reads DialogWindow when Subscribe runs in this constructor, so HostScreen must
    /// already be an AppRouterScreen with its View set.
    /// </summary>
    public WaitViewModel(IScreen screen, string title, string description, string cancelButtonText, Func<bool> isComplete, Action onCancel, Action onComplete) : base(screen)
    {
        Title = title;
        Description = description;
        CancelButtonText = cancelButtonText;

        // Опрос в потоке окна, пока окно открыто
        var polling = Observable.Interval(PollInterval, RxApp.MainThreadScheduler)
            .Where(_ => isComplete())
            .Take(1)
            .TakeUntil(Observable.FromEventPattern(h => DialogWindow.Closed += h, h => DialogWindow.Closed -= h))
            .Subscribe(_ =>
            {
                // Take(1) makes onComplete run at most once.
                onComplete();
                Close();
            });

        CancelCommand = ReactiveCommand.Create(() =>
        {
            // Disposed first so a completion seen after Cancel cannot also fire onComplete.
            polling.Dispose();
            onCancel();
            Close();
        });
    }

    public string Title { get; }

    public string Description { get; }

    public string CancelButtonText { get; }

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
}
