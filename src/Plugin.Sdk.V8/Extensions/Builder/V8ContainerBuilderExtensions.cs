/*
 * Container registrations for iikoFront API V8 hosts. AddIiko reads the host restaurant, terminal
 * and terminal group from PluginContext.Operations while the container is being configured. It
 * registers the operation and notification services, plugin user PIN authentication and a
 * GeneralTerminalInfo snapshot. The two processor methods bind the SDK's generic processor
 * registration to the V8 interfaces and the iikoFront registration calls.
 * AddAndRegisterSdkServices adds single-instance app cache, external data, assortment and Sentry
 * event services.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.Sdk.Extensions.Builder
{
    /// <summary>
    /// Регистрации платформы iikoFront API V8.
    /// </summary>
    public static class V8ContainerBuilderExtensions
    {
        /// <summary>
        /// Сервисы iikoFront из <see cref="PluginContext"/>, права пользователя плагина и сведения о терминале и ресторане хоста.
        /// </summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            // Host data is read once, while the builder is configured, so GeneralTerminalInfo
            // keeps the values of that moment and does not follow later changes.
            var operations = PluginContext.Operations;
            var restaurant = operations.GetHostRestaurant();
            var terminal = operations.GetHostTerminal();
            var terminalsGroup = operations.GetHostTerminalsGroup();

            // The existing PluginContext objects are registered as instances, so the container
            // hands them out but never constructs them.
            builder.RegisterInstance(operations).As<IOperationService>();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>();

            // The PIN is checked through AuthenticateByPin; if the error delegate runs, it throws
            // an InvalidOperationException that carries the original exception as its inner
            // exception.
            return builder
                .AddPluginUserCredentials<ICredentials>(
                    pin => operations.AuthenticateByPin(pin),
                    (e, pin) => throw new InvalidOperationException($"Не удалось авторизовать пользователя плагина по PIN: {e.Message}", e))
                .AddGeneralTerminalInfo(new GeneralTerminalInfo
                {
                    TerminalId = terminal.Id,
                    TerminalName = terminal.Name,
                    TerminalsGroupId = terminalsGroup.Id,
                    TerminalsGroupName = terminalsGroup.Name,
                    RestaurantName = restaurant.Name,
                    CompanyName = restaurant.CompanyName,
                    RestaurantAddress = restaurant.Address,
                    RestaurantCrmId = restaurant.CrmId,
                    RestaurantTaxId = restaurant.TaxId,
                    RestaurantIikoUid = restaurant.IikoUid,
                    RestaurantDepartmentCode = restaurant.DepartmentCode,
                    RestaurantDepartmentId = restaurant.DepartmentId,
                    RestaurantLegalName = restaurant.LegalName,
                    RestaurantLegalAddress = restaurant.LegalAddress,
                    RestaurantRegistrationNumber = restaurant.RegistrationNumber,
                    FrontVersion = PluginContext.FrontVersion,
                    ConfigsDirectoryPath = PluginContext.ConfigsDirectoryPath
                });
        }

        /// <summary>
        /// Регистрирует платёжные системы сборки плагина в iikoFront при их создании.
        /// </summary>
        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Each processor the generic method produces is passed to RegisterPaymentSystem on the
            // host operations.
            return builder.AddAndRegisterPaymentProcessors<IPaymentProcessor>(assembly, subscription,
                processor => PluginContext.Operations.RegisterPaymentSystem(processor));
        }

        /// <summary>
        /// Регистрирует обработчики задач печати чеков сборки плагина в iikoFront при их создании.
        /// </summary>
        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Same as for payment processors, but each processor goes to
            // RegisterChequeTaskProcessor.
            return builder.AddAndRegisterChequeTaskProcessor<IChequeTaskProcessor>(assembly, subscription,
                processor => PluginContext.Operations.RegisterChequeTaskProcessor(processor));
        }

        /// <summary>
        /// Сервисы SDK: кэш приложения, внешние данные заказов, номенклатура, события Sentry.
        /// </summary>
        public static ContainerBuilder AddAndRegisterSdkServices(this ContainerBuilder builder)
        {
            // One SdkAppCache per container wraps LazyCache over its own in-memory MemoryCache, so
            // cached entries live only in process memory and are shared by everything that
            // resolves IAppCache.
            builder.Register(ctx => new SdkAppCache(
                    new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions()))),
                    ctx.Resolve<ILogger>()))
                .As<IAppCache>().SingleInstance();

            builder.RegisterType<ExternalDataService>().As<IExternalDataService>().SingleInstance();
            builder.RegisterType<AssortmentService>().As<IAssortmentService>().SingleInstance();

            // The constants are resolved when the singleton is first created, and SentryDsn is
            // passed as a separate argument next to the whole constants object.
            builder.Register(ctx =>
                {
                    var constants = ctx.Resolve<IGeneralConstantsService>();
                    return new SentryEventService(constants, ctx.Resolve<ILogger>(), constants.SentryDsn);
                })
                .As<ISentryEventService>().SingleInstance();

            return builder;
        }
    }
}
