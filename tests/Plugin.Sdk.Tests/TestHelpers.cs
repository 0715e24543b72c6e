/*
 * Shared fixtures for the SDK tests. CreateTerminalService builds a TerminalService from a new
 * cache, a file system service, a device service and a terminal client, all pointed at the local
 * cloud stub. It returns the cache and the configuration together with the service, so a test can
 * inspect what the service stored or was given. UniqueKey makes names that don't collide between
 * tests, and Eventually waits for effects that happen asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LazyCache;
using Serilog;
using TerminalService.Sdk.Clients;
using TerminalService.Sdk.Models;
using TerminalService.Sdk.Services;
using Xunit;

namespace Plugin.Sdk.Tests
{
    /// <summary>
    /// Собирает TerminalService так же, как его связывает SDK, против облачной заглушки на localhost:5195
    /// </summary>
    internal static class TestHelpers
    {
        /// <summary>
        /// StartTests also uses this base address to read the stub's /sentry/events endpoint.
        /// </summary>
        public const string CloudServer = "http://localhost:5195";

        public static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();

        /// <summary>
        /// With no deviceGuid, each call gets a new random device, and null attributes become an
        /// empty dictionary. The service and the TerminalClient get the same configuration and
        /// cache instances, so they share one state.
        /// </summary>
        public static (TerminalService.Sdk.Services.TerminalService Service, IAppCache Cache, TerminalServiceConfiguration Configuration) CreateTerminalService(
            string componentKey, Guid? deviceGuid = null, Dictionary<string, object> attributes = null)
        {
            var cache = new CachingService();
            var configuration = new TerminalServiceConfiguration
            {
                Server = CloudServer,
                DeviceGuid = deviceGuid ?? Guid.NewGuid(),
                ComponentKey = componentKey,
                Attributes = attributes ?? new Dictionary<string, object>()
            };
            var fileSystem = new FileSystemService(Logger);
            var service = new TerminalService.Sdk.Services.TerminalService(cache, Logger, configuration, fileSystem,
                new DeviceService(Logger, fileSystem), new TerminalClient(configuration, cache, Logger));
            return (service, cache, configuration);
        }

        /// <summary>
        /// Example: the prefix "comp" gives "comp-" followed by 32 hex digits with no hyphens,
        /// because of the N format.
        /// </summary>
        public static string UniqueKey(string prefix) => $"{prefix}-{Guid.NewGuid():N}";

        /// <summary>Ждёт выполнения условия, не дольше 10 с</summary>
        public static void Eventually(Func<bool> condition, string because)
        {
            // The deadline is set once before the loop, so the whole wait stays near 10 s however
            // long each check takes. The condition is checked before any sleep, so a condition
            // that is already true returns at once.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                // Fails the test with the "because" text once the deadline has passed. Polling
                // every 50 ms gives roughly 200 checks at most.
                Assert.True(DateTime.UtcNow < deadline, because);
                Thread.Sleep(50);
            }
        }
    }
}
