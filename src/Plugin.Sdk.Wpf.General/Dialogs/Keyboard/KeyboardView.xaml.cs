/*
 * Hosts the text-input dialog for ReactiveUI view lookup. The ViewModel property's change callback
 * copies each new value into DataContext, so the XAML binds to the assigned view model.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.Keyboard;

/// <summary>
/// Interaction logic for KeyboardView.xaml
/// </summary>
public partial class KeyboardView : IViewFor<KeyboardViewModel>
{
    public KeyboardView()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(KeyboardViewModel), typeof(KeyboardView),
        new PropertyMetadata(null, (d, e) => ((KeyboardView)d).DataContext = e.NewValue));
    public KeyboardViewModel ViewModel
    {
        get => (KeyboardViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    /// <summary>
    /// Routes the untyped IViewFor setter through the typed property, so DataContext updates either
    /// way.
    /// </summary>
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (KeyboardViewModel)value; }
}
