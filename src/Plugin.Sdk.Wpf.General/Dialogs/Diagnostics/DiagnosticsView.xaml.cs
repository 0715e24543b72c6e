/*
 * Hosts the diagnostics dialog for ReactiveUI view lookup through IViewFor. Assigning ViewModel,
 * either typed or through the untyped interface property, also sets DataContext, so the XAML
 * bindings follow the new view model.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics;

/// <summary>
/// Interaction logic for DiagnosticsView.xaml
/// </summary>
public partial class DiagnosticsView : IViewFor<DiagnosticsViewModel>
{
    public DiagnosticsView()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(DiagnosticsViewModel), typeof(DiagnosticsView),
        new PropertyMetadata(null, (d, e) => ((DiagnosticsView)d).DataContext = e.NewValue));
    public DiagnosticsViewModel ViewModel
    {
        get => (DiagnosticsViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// The cast throws if a view model of a different type is assigned.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (DiagnosticsViewModel)value; }
}
