/*
 * Wires a plugin's Autofac container into WPF. Before the build, it registers screen types from
 * the plugin assembly. After the build, it publishes the container to PluginContext, sets the
 * reactive lifetime scope and makes sure a WPF Application exists. If the SDK had to create that
 * Application, it ties its shutdown to the plugin's subscription. It then applies the theme on the
 * UI thread and logs the monitor layout.
 */
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Plugin.Sdk.Base;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Container;
using System.Reflection;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Extensions;

namespace Plugin.Sdk;

public abstract class EntryPointWpf<TFrontPlugin, TGeneralConstantsService> : BaseEntryPoint<TFrontPlugin, TGeneralConstantsService>
    where TFrontPlugin : IFrontPlugin, new()
    where TGeneralConstantsService : IGeneralConstantsService
{
    /// <summary>
    /// Register screens
    /// </summary>
    public override ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
    {
        builder.RegisterScreens(assembly);

        return builder;
    }

    public override IContainer AfterBuild(IContainer container, Assembly assembly)
    {
        container
            .SetContainerToLocator(PluginContext.SetContainer)
            .SetReactiveLifetimeScope();

        // This is read before Initialize so that it records whether an Application existed
        // beforehand. Only an Application that this SDK creates is later shut down with the
        // plugin.
        var startsApplication = Application.Current is null;
        Application.Current.Initialize();
        if (startsApplication)
        {
            // Завершаем приложение WPF, запущенное SDK, вместе с плагином
            Subscription.Add(Disposable.Create(Application.Current, ViewExtensions.Shutdown));
        }

        // Invoke runs synchronously on the Application's dispatcher, because WPF resources belong
        // to the UI thread.
        Application.Current.Dispatcher.Invoke(() => container.Resolve<Plugin.Sdk.Wpf.Services.ResourceService>().SetTheme(Application.Current.Resources));

        // Логируем конфигурацию мониторов при старте
        LogMonitorConfiguration(container.Resolve<Serilog.ILogger>());

        return container;
    }

    /// <summary>
    /// Логирует конфигурацию всех подключенных мониторов
    /// </summary>
    private static void LogMonitorConfiguration(Serilog.ILogger logger)
    {
        // Any exception is logged and swallowed, so a failure while logging monitors never stops
        // AfterBuild from returning the container.
        try
        {
            var allScreens = System.Windows.Forms.Screen.AllScreens;
            var frontProcess = WindowExtensions.GetCachedIikoFrontProcess();
            // If the front process has no main window, its handle is zero. The screen is then null
            // and is logged as the fallback text.
            var frontProcessScreen = frontProcess.MainWindowHandle != IntPtr.Zero
                ? System.Windows.Forms.Screen.FromHandle(frontProcess.MainWindowHandle)
                : null;

            logger?.Information("Мониторов подключено: {MonitorCount}. Процесс iiko принадлежит монитору {DisplayName}",
                allScreens.Length, frontProcessScreen?.DeviceName ?? "не определен");

            for (int i = 0; i < allScreens.Length; i++)
            {
                var screen = allScreens[i];

                // Monitors are numbered from 1, so allScreens[0] is logged as monitor 1.
                logger?.Information("{MonitorNumber} - name: {DisplayName}, " +
                    "resolution: {Width}x{Height}, " +
                    "position: {X},{Y}, " +
                    "primary: {PrimaryMarker}",
                    i + 1, screen.DeviceName,
                    screen.Bounds.Width, screen.Bounds.Height,
                    screen.Bounds.X, screen.Bounds.Y,
                    screen.Primary);
            }
        }
        catch (Exception ex)
        {
            logger?.Error(ex, "Ошибка при логировании конфигурации мониторов");
        }
    }
}
