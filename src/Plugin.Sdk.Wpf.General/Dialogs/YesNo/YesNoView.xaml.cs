/*
 * Hosts the yes/no dialog for ReactiveUI view lookup.
 */
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.YesNo;

/// <summary>
/// Interaction logic for YesNoView.xaml
/// </summary>
public partial class YesNoView : IViewFor<YesNoViewModel>
{
    public YesNoView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The change callback copies every assigned view model into DataContext, including one set
    /// through the untyped IViewFor.ViewModel property, which casts to YesNoViewModel.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(YesNoViewModel), typeof(YesNoView),
        new PropertyMetadata(null, (d, e) => ((YesNoView)d).DataContext = e.NewValue));
    public YesNoViewModel ViewModel
    {
        get => (YesNoViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
    object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (YesNoViewModel)value; }
}
