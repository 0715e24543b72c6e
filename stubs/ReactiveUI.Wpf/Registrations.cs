// Stand-in for ReactiveUI.Wpf's registrations and view activation (package not served): InitializeReactiveUI
// loads ReactiveUI.Wpf.Registrations by name; it makes the WPF dispatcher the main-thread scheduler and lets
// WhenActivated see WPF elements come and go (Loaded/Unloaded).
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using Splat;

namespace ReactiveUI
{
    /// <summary>
    /// Активация представлений WPF: Loaded — активно, Unloaded — нет
    /// </summary>
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view)
            => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;

            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Loaded += h,
                    h => element.Loaded -= h)
                .Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    h => element.Unloaded += h,
                    h => element.Unloaded -= h)
                .Select(_ => false);

            // Unlike ReactiveUI, ignores IsHitTestVisible and passes repeated values on.
            return loaded.Merge(unloaded);
        }
    }
}

namespace ReactiveUI.Wpf
{
    /// <summary>
    /// Регистрации WPF-части ReactiveUI
    /// </summary>
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            // ReactiveUI.Wpf also registers binding hooks and type converters here.
            registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));

            // Главный поток — поток диспетчера приложения WPF (пока приложения нет, текущий поток)
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => new DispatcherScheduler(Application.Current?.Dispatcher));
        }
    }
}
