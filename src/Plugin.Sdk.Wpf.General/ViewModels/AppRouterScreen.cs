using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading;
using ReactiveUI;
using Plugin.Sdk.Wpf.Views;

namespace Plugin.Sdk.Wpf.ViewModels;

/// <summary>
/// Screen thats combine Screen and Router
/// </summary>
public class AppRouterScreen : ReactiveObject, IScreen
{
    public AppRouterScreen()
    {
        Router = new();
        LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
        // Load is queued on the main-thread scheduler, so View must be assigned before it runs;
        // this constructor never sets it.
        LoadCommand.Execute().RunAsync(CancellationToken.None);
    }

    /// <summary>
    /// Router for navigation
    /// </summary>
    public RoutingState Router { get; }

    /// <summary>
    /// Window that contains this screen
    /// </summary>
    public AppRouter View { get; internal set; }

    /// <summary>
    /// Command to load screen
    /// </summary>
    public ReactiveCommand<Unit, Unit> LoadCommand { get; }

    /// <summary>
    ///  Load screen
    /// </summary>
    public IObservable<Unit> LoadObservable()
        => Observable.Start(Load, RxApp.MainThreadScheduler);

    /// <summary>
    /// Synchronous loading
    /// </summary>
    private void Load()
    {
        // Invoke blocks until Activate has run on the window's own dispatcher thread.
        View.Dispatcher.Invoke(() =>
        {
            View.Activate();
        });
    }
}
