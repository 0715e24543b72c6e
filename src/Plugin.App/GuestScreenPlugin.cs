using System;
using System.Reactive.Disposables;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Models;
using Resto.Front.Api;

namespace Plugin.App;

/// <summary>
/// Класс, который создаёт iikoFront: запуск делают BaseEntryPoint и EntryPointWpf, журнал — журнал iikoFront.
/// </summary>
public sealed class GuestScreenPlugin : EntryPointWpf<GuestScreenFrontPlugin, GeneralConstantsService>, Resto.Front.Api.IFrontPlugin
{
    public override void Info(string msg) => PluginContext.Log.Info(msg);

    public override void Warn(string msg) => PluginContext.Log.Warn(msg);

    /// <summary>
    /// A null exception goes to the message-only log call, so the host log never gets a null
    /// exception argument.
    /// </summary>
    public override void Error(string msg, Exception ex)
    {
        if (ex is null)
        {
            PluginContext.Log.Error(msg);
            return;
        }

        PluginContext.Log.Error(msg, ex);
    }

    /// <summary>
    /// Passes a null exception to the two-argument overload, which then takes its message-only
    /// branch.
    /// </summary>
    public override void Error(string msg) => Error(msg, null);
}

/// <summary>
/// Гостевой экран: регистрации iikoFront V8 и запуск.
/// </summary>
public sealed class GuestScreenFrontPlugin : Sdk.Interfaces.IFrontPlugin
{
    public void Configuration(ContainerBuilder builder)
    {
        builder.AddIiko()
            .AddAndRegisterSdkServices();

        // Один сервис лояльности на всё время работы плагина: плагин лояльности вызывает его UpdateContext
        builder.RegisterType<LoyaltyService>().As<ILoyaltyService>().SingleInstance();

        // Атрибут ресторана `electronic_queue` нужен в контексте оргструктуры
        builder.Register(_ => new OrgStructureContextAttributeKeys(new[] { RestaurantQueueTagSource.AttributeKey }))
            .AsSelf().SingleInstance();
    }

    public void Run(IContainer container, CompositeDisposable subscription)
    {
        // Resolving here creates the single loyalty service at startup instead of on first use.
        // The result is not needed.
        container.Resolve<ILoyaltyService>();

        var operations = container.Resolve<IOperationService>();
        // Both buttons join the plugin subscription, so disposing the plugin releases them. The
        // view service is resolved again on every click.
        subscription.Add(operations.AddButtonToPluginsMenu("Гостевой экран: подключение",
            () => container.Resolve<IViewService>().ShowGuestScreenConnection()));
        subscription.Add(operations.AddButtonToPluginsMenu("Гостевой экран: настройки",
            () => container.Resolve<IViewService>().ShowGuestScreenConfigurator()));
    }
}
