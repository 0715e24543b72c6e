/*
 * Hosts the notification dialog for ReactiveUI view lookup through IViewFor.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Notification;

/// <summary>
/// Interaction logic for NotificationView.xaml
/// </summary>
public partial class NotificationView : IViewFor<NotificationViewModel>
{
    public NotificationView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The change callback mirrors ViewModel into DataContext, so XAML bindings resolve against the
    /// view model however it was assigned, including through the untyped IViewFor.ViewModel setter.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NotificationViewModel), typeof(NotificationView),
        new PropertyMetadata(null, (d, e) => ((NotificationView)d).DataContext = e.NewValue));
    public NotificationViewModel ViewModel
    {
        get => (NotificationViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NotificationViewModel)value; }
}
