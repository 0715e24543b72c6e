/*
 * WPF window for AppRouterScreen. While the window is active, it binds the screen's router to the
 * routed view host. When KeyDownEvent is ByFoAlways, it also attaches key-down handling through
 * the dialog notify service.
 */
using System.Reactive.Disposables;
using System.Windows;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Models;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Views;

/// <summary>
/// Interaction logic for AppRouter.xaml
/// </summary>
public partial class AppRouter : IViewFor<AppRouterScreen>
{
    public AppRouter(AppRouterScreen appRouterViewModel, AppRouterOptions options, IDialogNotifyService notifyService)
    {
        InitializeComponent();

        ViewModel = appRouterViewModel;
        // This back-reference lets the screen's Load reach this window, which it uses to call
        // Activate.
        ViewModel.View = this;

        // Everything added to disposables is disposed on deactivation. This removes the binding
        // and the key-down hook, and they are recreated on the next activation.
        this.WhenActivated((CompositeDisposable disposables) =>
        {
            this.OneWayBind(ViewModel, x => x.Router, x => x.RoutedViewHost.Router)
                .DisposeWith(disposables);

            if (options.KeyDownEvent is Enums.KeyDownEventHandle.ByFoAlways)
            {
                notifyService.CreateKeyDownEvent(this)
                    .DisposeWith(disposables);
            }
        });
    }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(AppRouterScreen), typeof(AppRouter));
    public AppRouterScreen ViewModel
    {
        get => (AppRouterScreen)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// Non-generic IViewFor access. Assigning a value that is not an AppRouterScreen throws
    /// InvalidCastException.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (AppRouterScreen)value; }
}
