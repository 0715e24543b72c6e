using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Interfaces;
using Serilog;

namespace Plugin.Sdk.Base;

/// <summary>
/// Основа класса, который создаёт iikoFront: собирает контейнер Autofac и запускает плагин.
/// </summary>
/// <typeparam name="TFrontPlugin">Плагин, который регистрирует свои зависимости и запускается.</typeparam>
/// <typeparam name="TGeneralConstantsService">Общие константы плагина.</typeparam>
public abstract class BaseEntryPoint<TFrontPlugin, TGeneralConstantsService> : IDisposable
    where TFrontPlugin : IFrontPlugin, new()
    where TGeneralConstantsService : IGeneralConstantsService
{
    private readonly IContainer _container;

    /// <summary>
    /// Подписки плагина, завершаются вместе с ним.
    /// </summary>
    protected CompositeDisposable Subscription { get; } = new CompositeDisposable();

    /// <summary>
    /// Builds the container and starts the plugin inside the constructor. On any failure it logs,
    /// disposes what exists and rethrows to the host.
    /// </summary>
    protected BaseEntryPoint()
    {
        try
        {
            var assembly = GetType().Assembly;
            var frontPlugin = new TFrontPlugin();
            var builder = new ContainerBuilder();

            // Logger callbacks point at the abstract logging methods, so SDK log output reaches
            // the host log.
            builder.AddGeneralConstantsService<TGeneralConstantsService>()
                .AddLogger(() => new LoggerConfiguration(), _ => new Dictionary<string, string>(),
                    Error, Warn, Info, Info, Info, Error)
                .RegisterServices(assembly)
                .AddAndRegisterWorkers(assembly, Subscription)
                .AddAndRegisterHandlers(assembly, Subscription)
                .RegisterHttpClientFabric()
                .RegisterTerminalServiceComponents(_ => new Dictionary<string, string>())
                .RegisterTerminalMonitoringComponents()
                .RegisterPayloadComponents()
                .RegisterOrdersLivestateComponents()
                .RegisterOrgStructureComponents();

            // Plugin registrations are added last. Under Autofac's last-wins rule they override
            // SDK defaults, such as the empty OrgStructureContextAttributeKeys.
            PreBuild(builder, assembly);
            builder.AddPluginConfigurations(frontPlugin);

            _container = builder.Build();
            // Types marked with PrecreationAttribute are created before RunPlugin, so they already
            // exist when the plugin starts.
            AfterBuild(_container, assembly)
                .CreateAllWithPrecreationAttribute()
                .RunPlugin(frontPlugin, Subscription);
        }
        catch (Exception e)
        {
            Error($"Plugin start failed: {e.Message}", e);
            // _container is still null if Build failed. Dispose allows for that.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Регистрации, которые добавляет платформа плагина до регистраций самого плагина.
    /// </summary>
    public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly) => builder;

    /// <summary>
    /// Действия платформы плагина сразу после сборки контейнера.
    /// </summary>
    public virtual IContainer AfterBuild(IContainer container, Assembly assembly) => container;

    /// <summary>
    /// Информация в журнал iikoFront.
    /// </summary>
    public abstract void Info(string msg);

    /// <summary>
    /// Предупреждение в журнал iikoFront.
    /// </summary>
    public abstract void Warn(string msg);

    /// <summary>
    /// Ошибка в журнал iikoFront.
    /// </summary>
    public abstract void Error(string msg, Exception ex);

    /// <summary>
    /// Ошибка без исключения в журнал iikoFront.
    /// </summary>
    public abstract void Error(string msg);

    public void Dispose()
    {
        // Subscriptions are disposed before the container that built their services.
        Subscription.Dispose();
        _container?.Dispose();
    }
}
