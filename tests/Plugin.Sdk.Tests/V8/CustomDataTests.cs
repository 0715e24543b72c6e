/*
 * Checks expiry and cleanup of custom data written through ExternalDataService. A one-second
 * absolute entry is removed by the cleanup that a newly created service runs. A one-second sliding
 * entry survives because it is read every 300 ms, and a one-hour entry stays. Entries the host
 * wrote in other formats are neither removed nor returned by the service. At the end the host
 * clears all custom data directly.
 */
using System;
using System.Threading;
using Plugin.Sdk.Models.CacheOptions;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.V8
{
    public class CustomDataTests
    {
        [Fact]
        public void Cleanup_RemovesOnlyExpiredEntriesOfItsFormat_AndHostMayClearAll()
        {
            var host = new TestHost();
            var log = new LogCollector();
            var order = host.AddOrder(1);
            var second = TimeSpan.FromSeconds(1);
            using var service = host.NewExternalDataService(log.Logger);

            // With a one-second absolute lifetime, this entry has expired after the five 300 ms
            // waits below, which take 1.5 s.
            service.SetCustomData("absolute", "a", cacheExpiration: new CacheExpirationOptions { CacheExpiration = second });
            // The loop below relies on each read within a second of the last one extending this
            // sliding lifetime.
            service.SetCustomData("sliding", "s", order, new CacheExpirationOptions { CacheExpiration = second, UseSlidingExpiration = true });
            service.SetCustomData("long", "l", cacheExpiration: new CacheExpirationOptions { CacheExpiration = TimeSpan.FromHours(1) });
            // These are written straight through the host, not in the service's format. The test
            // expects them left in place, and expects the service to return null for "foreign".
            host.Operations.AddOrUpdateCustomData("foreign", "not our format");
            host.Operations.AddOrUpdateCustomData("foreign-json", "{\"table\":5}");

            // Чтения продлевают скользящий срок, абсолютный истекает
            for (var i = 0; i < 5; i++)
            {
                // 300 ms is below the one-second window, so each read comes before the sliding
                // entry can expire.
                Thread.Sleep(300);
                Assert.Equal("s", service.TryGetCustomData("sliding", order));
            }

            // Очистка идёт при создании сервиса и затем раз в 2 часа
            using (host.NewExternalDataService(log.Logger))
            {
                // Only the new service's start-up cleanup matters here. Polling covers that
                // cleanup finishing after the constructor returns.
                Eventually(() => host.Operations.TryGetCustomData("absolute") == null, "истёкшая запись удалена");
            }

            // The cleanup must not touch the sliding entry, which was read well within its window,
            // or the one-hour entry.
            Assert.Equal("s", service.TryGetCustomData("sliding", order));
            Assert.Equal("l", service.TryGetCustomData("long"));
            Assert.Equal("not our format", host.Operations.TryGetCustomData("foreign"));
            Assert.Null(service.TryGetCustomData("foreign"));
            Assert.Equal("{\"table\":5}", host.Operations.TryGetCustomData("foreign-json"));

            host.Operations.ClearCustomData(host.Notifications);
            Assert.Empty(host.Operations.GetAllCustomData());
        }
    }
}
