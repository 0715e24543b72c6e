/*
 * Hosts the wait dialog for ReactiveUI view lookup. Each ViewModel assignment, typed or through
 * IViewFor, is copied into DataContext for the XAML bindings.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Wait;

/// <summary>
/// Interaction logic for WaitView.xaml
/// </summary>
public partial class WaitView : IViewFor<WaitViewModel>
{
    public WaitView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The callback runs only on changes, so nothing is copied until a view model is first
    /// assigned.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(WaitViewModel), typeof(WaitView),
        new PropertyMetadata(null, (d, e) => ((WaitView)d).DataContext = e.NewValue));
    public WaitViewModel ViewModel
    {
        get => (WaitViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (WaitViewModel)value; }
}
