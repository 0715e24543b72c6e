/*
 * Hosts the numeric keypad dialog for ReactiveUI view lookup. Setting ViewModel copies it into
 * DataContext through the property's change callback.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Numpad;

/// <summary>
/// Interaction logic for NumpadView.xaml
/// </summary>
public partial class NumpadView : IViewFor<NumpadViewModel>
{
    public NumpadView()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(NumpadViewModel), typeof(NumpadView),
        new PropertyMetadata(null, (d, e) => ((NumpadView)d).DataContext = e.NewValue));
    public NumpadViewModel ViewModel
    {
        get => (NumpadViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// The untyped setter casts to NumpadViewModel and goes through the typed property.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NumpadViewModel)value; }
}
