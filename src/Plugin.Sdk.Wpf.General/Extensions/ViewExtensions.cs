/*
 * Makes sure a WPF Application exists for hosts that run none, by starting one on a dedicated STA
 * thread, and can stop it again. Initialize uses double-checked locking on a static flag and
 * blocks until the new app's Startup event fires. Shutdown asks that app's dispatcher to shut down
 * and waits for its thread to end.
 */
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;

using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewExtensions
    {
        private static readonly object _initializationLock = new();
        private static bool _isInitialized = false;

        public static void Initialize(this Application application)
        {
            if (_isInitialized)
            {
                return;
            }

            lock (_initializationLock)
            {
                if (_isInitialized)
                {
                    return;
                }
                
                // An existing application means nothing is started; the flag stays false, so a
                // later call checks again.
                if (application is not null)
                {
                    return;
                }

                using (ManualResetEvent uiThreadStartedSignal = new(false))
                {
                    Thread uiThread = new (() => AppCreateAndStart(uiThreadStartedSignal));
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                    // Blocks until Startup fires, so the new app's dispatcher loop is running
                    // before the caller continues.
                    uiThreadStartedSignal.WaitOne();

                    _isInitialized = true;
                }
            }
        }

        public static void Shutdown(this Application application)
        {
            application.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
            // Join blocks until the UI thread leaves Run, so calling this from that same thread
            // would never return.
            application.Dispatcher.Thread.Join();
        }

        private static void AppCreateAndStart(ManualResetEvent manualResetEvent)
        {
            // OnExplicitShutdown keeps the app alive with no windows open until its dispatcher is
            // shut down.
            Application app = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            
            StartupEventHandler onStartup = null;
            // The handler removes itself after signalling, so the event is set only once.
            onStartup = (sender, e) =>
            {
                manualResetEvent.Set();
                app.Startup -= onStartup;
            };
            app.Startup += onStartup;

            app.Run();
        }
    }
}
