/*
 * Registers the plugin's components with an Autofac container builder through chained extension
 * methods, and each method returns the same builder. RegisterServices scans an assembly and binds
 * service classes by a naming convention. The other methods add configuration factories and client
 * types for the terminal, monitoring, payload, order state and org structure integrations. Several
 * factories resolve IGeneralConstantsService, GeneralTerminalInfo or IDeviceService only when they
 * run, so those must be registered before anything is resolved. The release type from the
 * constants service picks servers and realms at resolve time, not at registration time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Clients.Orders.Livestate.Client;
using Clients.Orders.Livestate.Interfaces;
using Clients.Orders.Livestate.Models;
using Clients.OrgStructure.Client;
using Clients.OrgStructure.Interfaces;
using Clients.OrgStructure.Models;
using Clients.Payload.Client;
using Clients.Payload.Interfaces;
using Clients.Payload.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Workers;
using TerminalMonitoring.Sdk.Interfaces;
using TerminalMonitoring.Sdk.Models;
using TerminalMonitoring.Sdk.Services;
using TerminalService.Sdk.Clients;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models;
using TerminalService.Sdk.Services;
using MonitoringAgentClient = TerminalService.Sdk.Clients.MonitoringAgentClient;

namespace Plugin.Sdk.Extensions.Builder;

/// <summary>
/// The context of Autofac DI container
/// </summary>
public static class ContainerBuilderExtensions
{
    /// <summary>
    /// Регистрация декларированных сервисов.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    /// <param name="assembly">Сборка с декларированными сервисами.</param>
    public static ContainerBuilder RegisterServices(this ContainerBuilder builder, System.Reflection.Assembly assembly)
    {
        // Only exported concrete types whose names end in "Service" are considered. For example, a
        // class FooService implementing IFooService is bound to that interface with Autofac's
        // default per-dependency lifetime.
        foreach (var serviceType in assembly.GetExportedTypes().Where(type=> type.Name.EndsWith("Service") && !type.IsAbstract && !type.IsInterface ))
        {
            // The interface name must be exactly "I" plus the class name. Any other interfaces the
            // class implements are ignored.
            var interfaceType = serviceType.GetInterfaces()
                .FirstOrDefault(type => type.Name == $"I{serviceType.Name}");

            if (interfaceType is not null)
            {
                builder.RegisterType(serviceType).As(interfaceType);
            }
            else
            {
                // With no matching interface, a class is registered only when its direct base type
                // name starts with one of two prefixes. A generic base such as
                // "ConfigurationService`1" still matches, because StartsWith ignores the arity
                // suffix. Any other class is skipped.
                var baseType = serviceType.BaseType;
                if (baseType?.Name.StartsWith("ConfigurationService") is true)
                {
                    // The class is bound as a single instance under its base type, so every
                    // consumer of that base shares one object.
                    builder.RegisterType(serviceType).As(baseType).SingleInstance();
                }
                // A name starting with "RemoteConfigurationService" does not start with
                // "ConfigurationService", so at most one of these two branches fires for a class.
                if (baseType?.Name.StartsWith("RemoteConfigurationService") is true)
                {
                    builder.RegisterType(serviceType).As(baseType).SingleInstance();
                }
            }
        }

        // This is added after the scan, so it becomes the default ILocalCacheService even if the
        // scan bound another class to it. By default Autofac resolves the last registration.
        builder.RegisterType<LocalCacheService>().As<ILocalCacheService>()
            .SingleInstance()
            .OnActivated(x => {
                // OnActivated runs once for this singleton, so the database is initialized on
                // first resolve, before the requester receives the cache.
                x.Instance.InitializeDataBase();
            });

        return builder;
    }

    /// <summary>
    /// Регистрация клиентских сервисов для HTTP-запросов.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterHttpClientFabric(this ContainerBuilder builder)
    {
        // The one-minute timeout is handed to the shared HTTP client registration through its
        // configuration callback.
        Clients.General.HttpClient.Extensions.ContainerBuilderExtension.AddHttpClientFabric(builder, conf =>
        {
            conf.Timeout = TimeSpan.FromMinutes(1);
        });
        
        return builder;
    }

    /// <summary>
    /// Регистрация сервисов и клиентов для TerminalService.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterTerminalServiceComponents(this ContainerBuilder builder, Func<IComponentContext, Dictionary<string, string>> getTags)
    {
        // Registration for internal TerminalService part
        builder.Register(ctx =>
        {
            // No lifetime is set on this registration, so the factory runs again on every resolve
            // of ITerminalServiceConfiguration and re-reads device and terminal data each time.
            var terminalInfo = ctx.Resolve<GeneralTerminalInfo>();
            var generalConstants = ctx.Resolve<IGeneralConstantsService>();

            var deviceGuid = ctx.Resolve<IDeviceService>().TryGetDeviceGuid();

            // When the device service yields Guid.Empty, the terminal id stands in as the device
            // guid.
            if (deviceGuid == Guid.Empty)
            {
                deviceGuid = terminalInfo.TerminalId;
            }

            // The entry for the configs directory reports the parent of the configured directory
            // rather than the directory itself. The version key embeds the component key, e.g.
            // "App.X.Version" with a value like "1.2-release".
            var attributes = new Dictionary<string, object>
            {
                ["Iiko.Restaurant.Address"] = terminalInfo.RestaurantAddress,
                ["Iiko.Restaurant.CrmId"] = terminalInfo.RestaurantCrmId,
                ["Iiko.Restaurant.TaxId"] = terminalInfo.RestaurantTaxId,
                ["Iiko.Restaurant.IikoUid"] = terminalInfo.RestaurantIikoUid,
                ["Iiko.Restaurant.Department.Code"] = terminalInfo.RestaurantDepartmentCode,
                ["Iiko.Restaurant.Department.Id"] = terminalInfo.RestaurantDepartmentId,
                ["Iiko.Restaurant.Legal.Name"] = terminalInfo.RestaurantLegalName,
                ["Iiko.Restaurant.Legal.Address"] = terminalInfo.RestaurantLegalAddress,
                ["Iiko.Restaurant.RegistrationNumber"] = terminalInfo.RestaurantRegistrationNumber,
                ["Iiko.Terminal.Id"] = terminalInfo.TerminalId,
                ["Iiko.Terminal.Name"] = terminalInfo.TerminalName,
                ["Iiko.Terminal.Group.Id"] = terminalInfo.TerminalsGroupId,
                ["Iiko.Terminal.Group.Name"] = terminalInfo.TerminalsGroupName,
                ["Iiko.Terminal.FrontVersion"] = terminalInfo.FrontVersion,
                ["Iiko.Terminal.ConfigsDirectoryPath"] = new System.IO.DirectoryInfo(terminalInfo.ConfigsDirectoryPath).Parent!.FullName,
                ["Iiko.Restaurant.Name"] = terminalInfo.RestaurantName,
                ["Iiko.Restaurant.CompanyName"] = terminalInfo.CompanyName,
                [$"App.{generalConstants.ComponentKey}.Version"] = $"{generalConstants.ReleaseVersion}-{generalConstants.ReleaseType}",
            };

            // Dictionary.Add throws on a key that already exists, so a caller tag cannot override
            // a built-in attribute. A duplicate makes the resolve fail.
            foreach (var tag in getTags.Invoke(ctx))
            {
                attributes.Add(tag.Key, tag.Value);
            }
            
            // This default server is used for every release type except "debug" and "debugdev",
            // which each replace it.
            var server = "https://terminals.platform.example";

            if (generalConstants.ReleaseType == "debug")
            {
                server = "http://localhost:5195";
            }

            if (generalConstants.ReleaseType == "debugdev")
            {
                server = "http://203.0.113.10:5341";
            }
            
            // With UseDefaultAttributes set to false, the dictionary built above is the whole
            // attribute set given to the configuration.
            return new TerminalServiceConfiguration
            {
                Attributes = attributes,
                ComponentKey = generalConstants.ComponentKey,
                DeviceGuid = deviceGuid,
                UseDefaultAttributes = false,
                Server = server
            };
        }).As<ITerminalServiceConfiguration>();

        // Per-dependency. The client receives its options from the registration below.
        builder.RegisterType<Clients.Keycloak.KeycloakAuthClient>()
            .As<Clients.Keycloak.IKeycloakAuthClient>();

        builder.Register(ctx =>
        {
            var generalConstants = ctx.Resolve<IGeneralConstantsService>();

            // The realm defaults to "master" and becomes "dev" for both debug release types. The
            // component key and token serve as login and password.
            var realm = "master";

            if (generalConstants.ReleaseType is "debug" or "debugdev")
            {
                realm = "dev";
            }

            return new Clients.Keycloak.Models.KeycloakClientOptions
            {
                Server = "https://auth.platform.example",
                Realm = realm,
                Login = generalConstants.ComponentKey,
                Password = generalConstants.ComponentToken
            };
        }).AsSelf();

        // Services for iiko Front plugins
        builder.RegisterType<TerminalService.Sdk.Services.TerminalService>()
            .As<ITerminalService>().SingleInstance();
        // These four are registered without a lifetime, so each resolve creates a new instance.
        // The TerminalService registered above is a singleton.
        builder.RegisterType<DeviceService>().As<IDeviceService>();
        builder.RegisterType<FileSystemService>().As<IFileSystemService>();
        builder.RegisterType<TerminalClient>().As<ITerminalClient>();
        builder.RegisterType<LocationClient>().As<ILocationClient>();

        return builder;
    }

    /// <summary>
    /// Регистрация сервисов и клиентов для TerminalMonitoring.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterTerminalMonitoringComponents(this ContainerBuilder builder)
    {
        // Registration for TerminalMonitoring internal part
        builder.Register(ctx =>
            {
                // The monitoring agent configuration uses a fixed local server and ignores the
                // release type.
                var configuration = new LocalAgentConfiguration();

                configuration.Server = "http://localhost:60537";
                // The default send delay is zero. The failure delays are four steps growing from
                // one minute to three hours.
                configuration.DefaultSendDelay = TimeSpan.Zero;
                configuration.FailureSendDelays =
                [
                    TimeSpan.FromMinutes(1),
                    TimeSpan.FromMinutes(5),
                    TimeSpan.FromMinutes(30),
                    TimeSpan.FromHours(3)
                ];

                return configuration;
            })
            .AsSelf();

        // The agent client and both processing services are singletons, so they share state across
        // all consumers.
        builder.RegisterType<MonitoringAgentClient>()
            .As<IMonitoringAgentClient>().SingleInstance();

        builder.RegisterType<RequestItemProcessingService>()
            .As<IRequestItemProcessingService>().SingleInstance();

        builder.RegisterType<DiagnosticItemProcessingService>()
            .As<IDiagnosticItemProcessingService>().SingleInstance();

        return builder;
    }


    /// <summary>
    /// Регистрация сервисов и клиентов для Payload.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterPayloadComponents(this ContainerBuilder builder)
    {
        // Registration for Payload internal part
        builder.Register(ctx =>
        {
            ctx.Resolve<IGeneralConstantsService>();
            
            return new PayloadClientOptions
            {
                Server = "https://payloads.platform.example",
            };
        }).AsSelf();

        // The payload client is per-dependency, and its options always carry the same server.
        builder.RegisterType<PayloadClient>().As<IPayloadClient>();

        return builder;
    }

    /// <summary>
    /// Регистрация сервисов и клиентов для OrdersLivestate.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterOrdersLivestateComponents(this ContainerBuilder builder)
    {
        // The order state options have a fixed server that the release type does not change.
        builder.Register(_ =>
        {
            return new OrdersLivestateClientOptions
            {
                Server = "http://203.0.113.20:30000",
            };
        }).AsSelf();

        builder.RegisterType<OrdersLivestateClient>().As<IOrdersLivestateClient>();

        return builder;
    }

    /// <summary>
    /// Регистрация сервисов и клиентов для OrgStructure.
    /// </summary>
    /// <param name="builder">Построитель Autofac.</param>
    public static ContainerBuilder RegisterOrgStructureComponents(this ContainerBuilder builder)
    {
        builder.Register(ctx =>
        {
            var generalConstants = ctx.Resolve<IGeneralConstantsService>();

            var server = "http://203.0.113.20:9418";

            // Both debug release types switch to a different host on the same port.
            if (generalConstants.ReleaseType is "debug" or "debugdev")
            {
                server = "http://203.0.113.10:9418";
            }

            return new OrgStructureClientOptions
            {
                Server = server,
            };
        }).AsSelf();

        // PreserveExistingDefaults keeps any IPluginUserResolver registered before this call as
        // the default. This no-op resolver is used only when none was registered.
        builder.RegisterType<NoopPluginUserResolver>()
            .As<IPluginUserResolver>()
            .SingleInstance()
            .PreserveExistingDefaults();

        // The key list is empty, and being a singleton, the same instance is shared by every
        // consumer.
        builder.Register(_ => new OrgStructureContextAttributeKeys(Array.Empty<string>()))
            .AsSelf().SingleInstance();

        builder.RegisterType<OrgStructureClient>().As<IOrgStructureClient>().SingleInstance();
        // The context service is bound both as IOrgStructureContext and as itself within one
        // singleton registration, so both resolve to the same instance.
        builder.RegisterType<OrgStructureContextService>().As<IOrgStructureContext>().AsSelf().SingleInstance();
        // The registration worker is exposed as IWorker and as itself, so consumers of either type
        // get the same singleton.
        builder.RegisterType<OrgStructureRegistrationWorker>().As<IWorker>().AsSelf().SingleInstance();

        return builder;
    }
}
