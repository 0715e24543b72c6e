/*
 * WPF code-behind that lets ReactiveUI attach a GuestScreenConfiguratorViewModel: the change
 * callback of the ViewModel dependency property copies each new value into DataContext, so XAML
 * bindings reach the view model.
 */
using System.Windows;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Interaction logic for GuestScreenConfiguratorView.xaml
/// </summary>
public partial class GuestScreenConfiguratorView : IViewFor<GuestScreenConfiguratorViewModel>
{
    public GuestScreenConfiguratorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The default is null; the callback runs on every change, so setting null also clears
    /// DataContext.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(GuestScreenConfiguratorViewModel), typeof(GuestScreenConfiguratorView),
        new PropertyMetadata(null, (d, e) => ((GuestScreenConfiguratorView)d).DataContext = e.NewValue));
    public GuestScreenConfiguratorViewModel ViewModel
    {
        get => (GuestScreenConfiguratorViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// The non-generic setter casts, so an object of another type throws InvalidCastException.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GuestScreenConfiguratorViewModel)value; }
}
