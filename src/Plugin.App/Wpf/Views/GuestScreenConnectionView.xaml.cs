/*
 * WPF code-behind for the connection dialog: ReactiveUI sets ViewModel, and the property callback
 * mirrors it into DataContext for the XAML bindings.
 */
using System.Windows;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.App.Wpf.Views;

/// <summary>
/// Interaction logic for GuestScreenConnectionView.xaml
/// </summary>
public partial class GuestScreenConnectionView : IViewFor<GuestScreenConnectionViewModel>
{
    public GuestScreenConnectionView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The callback fires on each new value, including null, keeping DataContext equal to
    /// ViewModel.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(GuestScreenConnectionViewModel), typeof(GuestScreenConnectionView),
        new PropertyMetadata(null, (d, e) => ((GuestScreenConnectionView)d).DataContext = e.NewValue));
    public GuestScreenConnectionViewModel ViewModel
    {
        get => (GuestScreenConnectionViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// The cast here throws InvalidCastException for any non-null object that is not a
    /// GuestScreenConnectionViewModel.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (GuestScreenConnectionViewModel)value; }
}
