/*
 * Builds an in-memory iikoFront host for the V8 tests. It has one restaurant, one terminal in a
 * terminal group tied to the Hall section, and an operation service for a plugin named TestPlugin
 * with number 1000. A user with PIN 1234 is added unless the constructor says otherwise. Helpers
 * add orders, create ExternalDataService instances signed in with that PIN, and fill the static
 * PluginContext before a plugin starts. HostLog and LogCollector keep iikoFront log lines and
 * Serilog events in memory, so tests can search them with Contains.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using LazyCache;
using LazyCache.Providers;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.Tests.V8
{
    /// <summary>
    /// Заглушка iikoFront, заполненная так же, как её заполняет examples/FrontHost
    /// </summary>
    internal sealed class TestHost
    {
        public const string UserPin = "1234";

        /// <summary>
        /// Sections that products can be tied to. Only Hall is given to the terminal group below.
        /// </summary>
        public readonly RestaurantSection Hall = new RestaurantSection("Зал");
        public readonly RestaurantSection Terrace = new RestaurantSection("Веранда");
        public readonly InMemoryNotificationService Notifications = new InMemoryNotificationService();
        /// <summary>
        /// Set once in the constructor; tests reach the whole host through this field.
        /// </summary>
        public readonly InMemoryOperationService Operations;

        public TestHost(bool withPluginUser = true)
        {
            var terminal = new Terminal(Guid.NewGuid(), "Касса 1");
            var restaurant = new Restaurant
            {
                Name = "Ресторан", CompanyName = "ООО «Тест»", Address = "Адрес", CrmId = 1, TaxId = "7700000000", IikoUid = "uid",
                DepartmentCode = "01", DepartmentId = Guid.NewGuid(), LegalName = "ООО «Тест»", LegalAddress = "Адрес", RegistrationNumber = "1"
            };
            // The name and number given here belong to Operations itself. ForPlugin views in the
            // tests use other names.
            Operations = new InMemoryOperationService(restaurant, terminal, new TerminalsGroup(Guid.NewGuid(), "Группа", terminal, Hall), "TestPlugin", 1000);
            // When withPluginUser is false, no user exists for UserPin, so a plugin starting
            // against this host cannot sign in with it; StartTests relies on this.
            if (withPluginUser)
            {
                Operations.AddUser(UserPin);
            }
        }

        /// <summary>
        /// isInUse true makes the order busy, which the retry-queue test uses to hold writes back.
        /// </summary>
        public Order AddOrder(int number, bool isInUse = false)
        {
            var order = new Order(number) { IsInUse = isInUse };
            Operations.AddOrder(order);
            return order;
        }

        public ExternalDataService NewExternalDataService(ILogger logger)
        {
            // Each service gets a new cache of its own, so services share no in-memory copies.
            // Sign-in with UserPin happens here, at creation.
            return new ExternalDataService(Operations, Notifications, Operations.AuthenticateByPin(UserPin), NewCache(), logger);
        }

        /// <summary>Как хост перед созданием плагина</summary>
        public HostLog SetPluginContext()
        {
            var log = new HostLog();
            // PluginContext is static, so these values apply to every plugin created later in the
            // process until another call overwrites them.
            PluginContext.Operations = Operations;
            PluginContext.Notifications = Notifications;
            PluginContext.Log = log;
            PluginContext.FrontVersion = "8.0";
            // The config directory is plugin-sdk-tests/Configs/Example under the system temp
            // directory.
            PluginContext.ConfigsDirectoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plugin-sdk-tests", "Configs", "Example");
            return log;
        }

        /// <summary>
        /// Each call creates a separate MemoryCache, so no two callers ever share a cache.
        /// </summary>
        public static IAppCache NewCache() => new CachingService(new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
    }

    /// <summary>Журнал iikoFront, который запоминает записи</summary>
    internal sealed class HostLog : ILog
    {
        /// <summary>
        /// A concurrent queue lets background threads log while the test enumerates the entries.
        /// </summary>
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        /// <summary>
        /// Each entry starts with its level; for example, Error("x") is stored as "ERROR x", the
        /// prefix StartTests searches for.
        /// </summary>
        public void Info(string message) => Messages.Enqueue($"INFO {message}");
        public void Warn(string message) => Messages.Enqueue($"WARN {message}");
        public void Error(string message) => Messages.Enqueue($"ERROR {message}");
        public void Error(string message, Exception exception) => Messages.Enqueue($"ERROR {message} {exception}");

        /// <summary>
        /// Substring match against every stored entry.
        /// </summary>
        public bool Contains(string part) => Messages.Any(message => message.Contains(part));
    }

    /// <summary>Serilog, который запоминает отрисованные сообщения</summary>
    internal sealed class LogCollector : ILogEventSink
    {
        private readonly ConcurrentQueue<string> _messages = new ConcurrentQueue<string>();

        public LogCollector()
        {
            // With a Verbose minimum level, every event reaches Emit on this instance.
            Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(this).CreateLogger();
        }

        public ILogger Logger { get; }

        /// <summary>
        /// Stores the rendered message followed by the exception text, so tests can search for
        /// either. When there is no exception, the entry ends in a trailing space.
        /// </summary>
        public void Emit(LogEvent logEvent) => _messages.Enqueue($"{logEvent.RenderMessage()} {logEvent.Exception}");

        public bool Contains(string part) => _messages.Any(message => message.Contains(part));
    }
}
