// Stand-in for ReactiveUI.Wpf's RoutedViewHost (package not served): in the XAML namespace http://reactiveui.net,
// shows the view that ViewLocator finds for the router's current view model (AppRouter.xaml binds its Router).
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ReactiveUI;

[assembly: XmlnsDefinition("http://reactiveui.net", "ReactiveUI")]

namespace ReactiveUI
{
    /// <summary>
    /// Показывает представление текущей модели представления маршрутизатора
    /// </summary>
    public class RoutedViewHost : ContentControl
    {
        public static readonly DependencyProperty RouterProperty = DependencyProperty.Register(nameof(Router), typeof(RoutingState), typeof(RoutedViewHost),
            new PropertyMetadata(null, (d, e) => ((RoutedViewHost)d).OnRouterChanged((RoutingState)e.NewValue)));

        private IDisposable _currentViewModelSubscription;

        public RoutingState Router
        {
            get => (RoutingState)GetValue(RouterProperty);
            set => SetValue(RouterProperty, value);
        }

        private void OnRouterChanged(RoutingState router)
        {
            _currentViewModelSubscription?.Dispose();
            _currentViewModelSubscription = router?.CurrentViewModel
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(ShowView);
        }

        private void ShowView(IRoutableViewModel viewModel)
        {
            if (viewModel == null)
            {
                Content = null;
                return;
            }

            var view = ViewLocator.Current.ResolveView(viewModel);
            view.ViewModel = viewModel;
            Content = view;
        }
    }
}
