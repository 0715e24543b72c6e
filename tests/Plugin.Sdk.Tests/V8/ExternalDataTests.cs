/*
 * Exercises ExternalDataService writing external data onto orders held by a TestHost. It covers
 * reads that prefer a cached copy over the order, public values on closed orders, and a retry
 * queue for orders that are busy, not yet in the host, or deleted. Each service made through
 * NewService is kept in a list and disposed when xUnit disposes the test class, so background work
 * stops with the test. xUnit creates a new class instance per test, so each test gets its own host
 * and log collector.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.Sdk.Models.CacheOptions;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.V8
{
    public class ExternalDataTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();
        private readonly LogCollector _log = new LogCollector();
        private readonly List<ExternalDataService> _services = new List<ExternalDataService>();

        /// <summary>
        /// Create services through this method rather than directly, so Dispose can stop them.
        /// </summary>
        private ExternalDataService NewService()
        {
            var service = _host.NewExternalDataService(_log.Logger);
            _services.Add(service);
            return service;
        }

        /// <summary>
        /// Reads straight from the host and skips every service cache, so it shows what actually
        /// reached the order.
        /// </summary>
        private string Read(IOrder order) => _host.Operations.TryGetOrderExternalDataByKey(order, "key");

        public void Dispose() => _services.ForEach(service => service.Dispose());

        [Fact]
        public void OrderExternalData_IsSet_ReadBackFromCacheCustomDataOrOrder_AndDeleted()
        {
            var order = _host.AddOrder(1);
            var writer = NewService();
            // Each service gets its own cache from TestHost.NewCache. An AppCache copy is
            // therefore seen only by this writer, while a CustomData copy lives in the host and is
            // seen by any service.
            writer.SetOrderExternalData("app", "app-value", order, new ExternalDataCacheOptions { CacheType = CacheType.AppCache });
            writer.SetOrderExternalData("custom", "custom-value", order, new ExternalDataCacheOptions { CacheType = CacheType.CustomData });
            Assert.Equal("app-value", _host.Operations.TryGetOrderExternalDataByKey(order, "app"));

            // Заказ изменён в обход сервиса: копии в кэше приложения и в CustomData главнее заказа
            var credentials = _host.Operations.AuthenticateByPin(TestHost.UserPin);
            // These host-level writes bypass the service, so neither kind of stored copy is
            // updated.
            _host.Operations.AddOrderExternalData("app", "order-value", false, order, credentials);
            _host.Operations.AddOrderExternalData("custom", "order-value", false, order, credentials);
            var reader = NewService();
            // The writer still holds its AppCache copy and returns the old value. The reader has
            // an empty cache and falls back to the order.
            Assert.Equal("app-value", writer.TryGetOrderExternalData("app", order));
            Assert.Equal("order-value", reader.TryGetOrderExternalData("app", order));
            // The CustomData copy is shared through the host, so even a new service returns it
            // instead of the order's value.
            Assert.Equal("custom-value", reader.TryGetOrderExternalData("custom", order));
            // An order that was never added to the host yields null.
            Assert.Null(reader.TryGetOrderExternalData("app", new Order(99)));

            // Deleting through the service clears the value on the order. A brand-new service then
            // has no copy left to fall back on.
            reader.DeleteOrderExternalData("app", order);
            Assert.Null(_host.Operations.TryGetOrderExternalDataByKey(order, "app"));
            Assert.Null(NewService().TryGetOrderExternalData("app", order));
        }

        [Fact]
        public void PublicValueOnClosedOrder_IsWrittenPrivate_OnlyWhenSwitchIsOn()
        {
            var open = _host.AddOrder(2);
            var closed = _host.AddOrder(3);
            closed.Status = OrderStatus.CLOSED;
            // A view of the same host as another plugin. It shows whether a value can be seen
            // outside the plugin that wrote it.
            var otherPlugin = _host.Operations.ForPlugin("OtherPlugin", 2000);
            var service = NewService();

            service.SetOrderExternalData("public", "v1", open, new ExternalDataCacheOptions { IsPublic = true });
            // Only the value on the open order stays public. On the closed order the switch makes
            // the value private: the writer can read it, but otherPlugin cannot. Without the
            // switch, nothing is written at all.
            service.SetOrderExternalData("switched", "v2", closed, new ExternalDataCacheOptions { IsPublic = true, SwitchPublicToPrivateWhenOrderClosed = true });
            service.SetOrderExternalData("skipped", "v3", closed, new ExternalDataCacheOptions { IsPublic = true });

            Assert.Equal("v1", otherPlugin.TryGetOrderExternalDataByKey(open, "public"));
            Assert.Equal("v2", _host.Operations.TryGetOrderExternalDataByKey(closed, "switched"));
            Assert.Null(otherPlugin.TryGetOrderExternalDataByKey(closed, "switched"));
            // Without the switch, a public write on a closed order leaves no value, even for the
            // writer.
            Assert.Null(_host.Operations.TryGetOrderExternalDataByKey(closed, "skipped"));
        }

        [Fact]
        public void RetryQueue_WritesBusyAndNotYetFoundOrders_DropsDeletedOne()
        {
            var service = NewService();
            Thread.Sleep(300); // первый проход повторов (при создании сервиса) позади
            // isInUse makes the order busy, so the immediate write cannot go through and the value
            // waits in the queue.
            var busy = _host.AddOrder(4, isInUse: true);
            var deleted = _host.AddOrder(5, isInUse: true);
            // This order is added to the host only after the write, so the first attempt finds no
            // order.
            var notYetFound = new Order(6);

            service.SetOrderExternalData("key", "busy", busy);
            service.SetOrderExternalData("key", "deleted", deleted);
            service.SetOrderExternalData("key", "late", notYetFound);
            _host.Operations.AddOrder(notYetFound);
            // The order is marked deleted and freed after its value is queued. The retry then
            // meets a deleted order, which is expected to be dropped with a log line.
            deleted.Status = OrderStatus.DELETED;
            deleted.IsInUse = false;

            Eventually(() => Read(notYetFound) == "late", "заказ, которого ещё не было, записан повтором");
            Eventually(() => _log.Contains("так как он был удален"), "удалённый заказ убран из очереди");
            // The busy order is still in use, so nothing has been written to it yet.
            Assert.Null(Read(busy));

            // Оба заказа снова доступны: записывается только занятый, удалённого в очереди нет
            deleted.Status = OrderStatus.NEW;
            busy.IsInUse = false;
            Eventually(() => Read(busy) == "busy", "занятый заказ записан, когда освободился");
            Assert.Null(Read(deleted));
        }
    }
}
