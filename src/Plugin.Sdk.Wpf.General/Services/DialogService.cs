/*
 * Opens view models in WPF windows. Each request resolves an AppRouter window and the requested
 * view model from the Autofac container, passing the caller's parameters by name together with
 * added "options", "router" and "screen" entries. All window work runs synchronously on the
 * application dispatcher. ShowDialog therefore returns only after the modal window closes, while
 * Show returns as soon as the window is shown. The input and message helpers open modal dialogs
 * with ModalDialogOptions and read their results through callbacks that the dialog's view model
 * invokes. CreateAndNavigate places each window on a target screen and, for the default attaching
 * type, keeps moving it back to that screen.
 */
using Autofac;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Plugin.Sdk.Wpf.Views;
using Plugin.Sdk.Wpf.Dialogs.Numpad;
using Plugin.Sdk.Wpf.Dialogs.Keyboard;
using Plugin.Sdk.Wpf.Dialogs.Notification;
using Plugin.Sdk.Wpf.Dialogs.YesNo;
using Plugin.Sdk.Wpf.Dialogs.Wait;

namespace Plugin.Sdk.Wpf.Services;

internal class DialogService : IDialogService
{
    #region Dependency

    private readonly Serilog.ILogger _logger;

    #endregion

    #region Properties

    /// <inheritdoc />
    public IContainer Container { get; private set; }

    #endregion

    #region Constructor

    public DialogService(Serilog.ILogger logger)
    {
        _logger = logger;

        // The container is taken from PluginContext once, at construction, and every Resolve below
        // uses it.
        Container = PluginContext.Container;
    }

    #endregion

    #region Navigate <IRoutableViewModel>

    /// <inheritdoc/>
    public T Navigate<T>(IScreen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        // Both Navigate overloads append their argument as a named parameter, so the resolved view
        // model can receive "screen" and "router" through constructor parameters of those names.
        parameters = parameters.Append(new NamedParameter("screen", screen)).ToArray();

        return Navigate<T>(screen.Router, parameters);
    }

    /// <inheritdoc/>
    public T Navigate<T>(RoutingState router, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        parameters = parameters.Append(new NamedParameter("router", router)).ToArray();

        var routableViewModel = Container.Resolve<T>(parameters);

        // Executing Navigate pushes the new view model onto the router's navigation stack. The
        // runtime type name is then logged.
        router.Navigate.Execute(routableViewModel);

        _logger?.Information("Navigate to {RoutableViewModel}", routableViewModel.GetType().Name);

        return routableViewModel;
    }

    #endregion

    #region ShowDialog

    /// <inheritdoc />
    public void ShowDialog<T>(params NamedParameter[] parameters) where T : IRoutableViewModel
        => ShowDialog<T>(ProcessAttachingType.ToIikoFront, null, AppRouterOptions.Default, parameters);

    /// <inheritdoc />
    public void ShowDialog<T>(AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel
        => ShowDialog<T>(ProcessAttachingType.ToIikoFront, null, options, parameters);

    /// <inheritdoc />
    public void ShowDialog<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
        => ShowDialog<T>(attachingType, screen, AppRouterOptions.Default, parameters);

    /// <inheritdoc />
    public void ShowDialog<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        Application.Current.Initialize();

        // Dispatcher.Invoke runs the block synchronously on the UI thread, so callers on worker
        // threads still create the window and run the modal loop on the dispatcher thread.
        Application.Current.Dispatcher.Invoke(() =>
        {
            // CreateAndNavigate resolves both the AppRouter and T with this same array, so both of
            // them receive "options".
            parameters = parameters.Append(new NamedParameter("options", options)).ToArray();

            var appRouter = CreateAndNavigate<T>(attachingType, screen, parameters);

            // Window.ShowDialog blocks until the window closes, so any callbacks the view model
            // invoked have already run when this method returns.
            appRouter.ShowDialog();
        });
    }

    #endregion

    #region Show

    /// <inheritdoc />
    public T Show<T>(params NamedParameter[] parameters) where T : IRoutableViewModel
        => Show<T>(ProcessAttachingType.ToIikoFront, null, AppRouterOptions.Default, parameters);

    /// <inheritdoc />
    public T Show<T>(AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel
        => Show<T>(ProcessAttachingType.ToIikoFront, null, options, parameters);

    /// <inheritdoc />
    public T Show<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
        => Show<T>(attachingType, screen, AppRouterOptions.Default, parameters);

    /// <inheritdoc />
    public T Show<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, AppRouterOptions options, params NamedParameter[] parameters) where T : IRoutableViewModel
    {
        // Assigned inside the dispatcher delegate. Because Invoke is synchronous, it holds the
        // navigated view model by the time it is returned, while the window stays open.
        T result = default;

        Application.Current.Initialize();

        Application.Current.Dispatcher.Invoke(() =>
        {
            parameters = parameters.Append(new NamedParameter("options", options)).ToArray();

            var appRouter = CreateAndNavigate<T>(attachingType, screen, out result, parameters);

            appRouter.Show();
        });

        return result;
    }
    
    public string ShowNumpad(
        string description = "Введите цифры",
        string initString = null,
        int maxLength = int.MaxValue,
        InputPresenterType presenterType = InputPresenterType.None,
        string specSymLeft = null,
        string specSymRight = null)
    {
        // Starts as initString, so closing the numpad without the view model calling textValue
        // returns the initial text unchanged, or null if none was given.
        string result = initString;

        // The view model receives this callback as "textValue" and writes the entered text into
        // the captured local, which is read after the modal dialog closes.
        Action<string> act = x => result = x;

        ShowDialog<NumpadViewModel>(ProcessAttachingType.ToIikoFront,
            null,
            AppRouterOptions.ModalDialogOptions,
            new NamedParameter("description", description),
            new NamedParameter("initString", initString),
            new NamedParameter("maxLength", maxLength),
            new NamedParameter("presenterType", presenterType),
            new NamedParameter("textValue", act),
            new NamedParameter("specSymLeft", specSymLeft),
            new NamedParameter("specSymRight", specSymRight));

        return result;
    }

    public string ShowKeyboard(
        string description = "Введите текст",
        string initString = null,
        int maxLength = int.MaxValue,
        InputPresenterType presenterType = InputPresenterType.None)
    {
        // Same callback pattern as ShowNumpad, without the special symbol parameters.
        string result = initString;

        Action<string> act = x => result = x;

        ShowDialog<KeyboardViewModel>(ProcessAttachingType.ToIikoFront,
            null,
            AppRouterOptions.ModalDialogOptions,
            new NamedParameter("description", description),
            new NamedParameter("initString", initString),
            new NamedParameter("maxLength", maxLength),
            new NamedParameter("presenterType", presenterType),
            new NamedParameter("textValue", act));

        return result;
    }

    public void ShowNotification(
        string title,
        string description,
        string continueButtonText)
    {
        ShowDialog<NotificationViewModel>(ProcessAttachingType.ToIikoFront,
            null,
            AppRouterOptions.ModalDialogOptions,
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("continueButtonText", continueButtonText));
    }

    public bool ShowYesNo(string title, string description, string yesButtonText = "Yes", string noButtonText = "No")
    {
        // Stays false unless the view model invokes pressAction, so a dialog closed any other way
        // reads as No.
        bool isYes = false;

        Action<bool> act = x =>
        {
            isYes = x;
        };

        // This overload uses the default attaching type with no explicit screen, the same path
        // that ShowNumpad spells out.
        ShowDialog<YesNoViewModel>(AppRouterOptions.ModalDialogOptions,
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("yesButtonText", yesButtonText),
            new NamedParameter("noButtonText", noButtonText),
            new NamedParameter("pressAction", act));

        return isYes;
    }

    public void ShowDiagnostics(
        string title,
        string description,
        string continueButtonText,
        Func<IEnumerable<TerminalMonitoring.Sdk.Models.DiagnosticItem>> diagnosticAction)
    {
        // The diagnostic items are passed as a function, leaving the view model to decide when to
        // call it.
        ShowDialog<Dialogs.Diagnostics.DiagnosticsViewModel>(AppRouterOptions.ModalDialogOptions,
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("continueButtonText", continueButtonText),
            new NamedParameter("diagnosticAction", diagnosticAction));
    }

    public void ShowWait(
        string title,
        string description,
        string cancelButtonText,
        Func<bool> isComplete,
        Action onCancel,
        Action onComplete)
    {
        // The completion check and both callbacks go to WaitViewModel, and this call blocks until
        // the wait window closes.
        ShowDialog<WaitViewModel>(AppRouterOptions.ModalDialogOptions,
            new NamedParameter("title", title),
            new NamedParameter("description", description),
            new NamedParameter("cancelButtonText", cancelButtonText),
            new NamedParameter("isComplete", isComplete),
            new NamedParameter("onCancel", onCancel),
            new NamedParameter("onComplete", onComplete));
    }

    #endregion

    #region Helpers

    private AppRouter CreateAndNavigate<T>(
        ProcessAttachingType attachingType,
        System.Windows.Forms.Screen screen,
        out T routableViewModel,
        params NamedParameter[] parameters) where T: IRoutableViewModel
    {
        // The window is resolved with the same parameters as T, including "options". The three
        // flags below are captured by the event handlers declared here, so each window has its own
        // set.
        var appRouter = Container.Resolve<AppRouter>(parameters);
        var locationRestoreInProgress = false;
        var locationRestorePending = false;
        var isClosed = false;

        // Fallback chain: the explicit screen, else the screen of the cached attached process,
        // else the primary screen. A null from GetProcessScreen falls through to the primary
        // screen.
        System.Windows.Forms.Screen GetTargetScreen()
            => screen
               ?? WindowExtensions.GetProcessScreen(WindowExtensions.GetCachedIikoFrontProcess())
               ?? System.Windows.Forms.Screen.PrimaryScreen;

        // Coalesces LocationChanged events. The pending flag lets only one restore be queued at a
        // time, the in-progress flag ignores events raised by MoveToScreen itself, and isClosed
        // stops restores after closing. For example, a drag that raises ten LocationChanged events
        // before the dispatcher runs queues a single move back.
        void RestoreTargetScreen(object sender, EventArgs e)
        {
            if (locationRestoreInProgress || locationRestorePending || isClosed)
                return;

            locationRestorePending = true;

            // BeginInvoke defers the move until the dispatcher has finished the current location
            // change, instead of moving the window from inside its own event.
            appRouter.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Cleared first, so a location change arriving after this queued move starts can
                // queue another restore.
                locationRestorePending = false;

                // The window may have closed between queuing and running.
                if (isClosed)
                    return;

                try
                {
                    locationRestoreInProgress = true;

                    // Handle is zero when the window has no native handle yet, and the current
                    // screen is then logged as unknown.
                    var currentHandle = new System.Windows.Interop.WindowInteropHelper(appRouter).Handle;
                    var currentScreen = currentHandle == IntPtr.Zero ? null : System.Windows.Forms.Screen.FromHandle(currentHandle);
                    var targetScreen = GetTargetScreen();

                    _logger?.Debug("Restore AppRouter position from {CurrentScreen} to {TargetScreen}",
                        currentScreen?.DeviceName ?? "unknown",
                        targetScreen?.DeviceName ?? "primary fallback");

                    appRouter.MoveToScreen(targetScreen);
                }
                finally
                {
                    // Reset in finally so that a failed move does not block all later restores.
                    locationRestoreInProgress = false;
                }
            }));
        }

        // Initial placement waits until the window has loaded. The restore handler is attached
        // only after that first move, so the move itself never triggers a restore.
        appRouter.Loaded += (sender, e) =>
        {
            var targetScreen = GetTargetScreen();

            _logger?.Debug("Move AppRouter to {ScreenSource}: {Screen}",
                screen == null ? "iikoFront screen" : "requested screen",
                targetScreen?.DeviceName ?? "primary fallback");
            ((Window)sender).MoveToScreen(targetScreen);

            if (attachingType == ProcessAttachingType.ToIikoFront)
                appRouter.LocationChanged += RestoreTargetScreen;
        };
        // Setting isClosed and unsubscribing together stop both new restores and any that are
        // already queued.
        appRouter.Closed += (sender, e) =>
        {
            isClosed = true;
            appRouter.LocationChanged -= RestoreTargetScreen;
        };

        // Windows using the default type are attached to the process window. Any other type
        // instead gets a Topmost window.
        if (attachingType == ProcessAttachingType.ToIikoFront)
            appRouter.AttachingToIikoWindowProcess();
        else
            appRouter.Topmost = true;

        // Navigation happens before the window is shown. Callers call Show or ShowDialog on the
        // returned window afterward.
        routableViewModel = Navigate<T>(appRouter.ViewModel, parameters);

        return appRouter;
    }

    /// <summary>
    /// Used by ShowDialog, which does not need the view model instance.
    /// </summary>
    private AppRouter CreateAndNavigate<T>(ProcessAttachingType attachingType, System.Windows.Forms.Screen screen, params NamedParameter[] parameters) where T : IRoutableViewModel
        => CreateAndNavigate<T>(attachingType, screen, out var _, parameters);

    #endregion
}
