/*
 * Checks app-level rules against in-memory test doubles: which kitchen orders count as in progress
 * or ready, that client tags live in order external data, how the main-terminal check uses its
 * cache, and that SyncLastCallExecutor, after a running call, runs only the newest waiting one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Models.ElectronicQueue;
using Plugin.App.Services;
using Plugin.Sdk.Tests.V8;
using Resto.Front.Api;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Organization;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.App
{
    public class AppRulesTests
    {
        /// <summary>
        /// Builds a kitchen order with one item per tuple, setting only its processing status and
        /// deleted flag.
        /// </summary>
        private static KitchenOrder Kitchen(params (KitchenOrderItemProcessingStatus Status, bool Deleted)[] items) => new KitchenOrder
        {
            Items = items.Select(item => (IKitchenOrderItem)new KitchenOrderItem { ProcessingStatus = item.Status, Deleted = item.Deleted }).ToList()
        };

        [Fact]
        public void KitchenStatuses_InProgressAndReady_IgnoreDeletedItems()
        {
            var idle = Kitchen((KitchenOrderItemProcessingStatus.Idle, false));
            var cooking = Kitchen((KitchenOrderItemProcessingStatus.Processing1, false), (KitchenOrderItemProcessingStatus.Idle, false));
            // The deleted Idle item must not hold the order back: with it skipped, only the
            // Processed item is left, so the order is expected to be ready and not in progress.
            var ready = Kitchen((KitchenOrderItemProcessingStatus.Processed, false), (KitchenOrderItemProcessingStatus.Idle, true));
            var served = Kitchen((KitchenOrderItemProcessingStatus.Served, false));

            // Only cooking, with one item in Processing1 beside an Idle one, is in progress;
            // served counts as neither in progress nor ready.
            Assert.Equal(new[] { false, true, false, false }, new[] { idle, cooking, ready, served }.Select(order => order.IsInProgress()));
            Assert.Equal(new[] { false, false, true, false }, new[] { idle, cooking, ready, served }.Select(order => order.IsReady()));
            // QueueOrderSummary is expected to give the same answers as the kitchen order it
            // wraps.
            Assert.True(new QueueOrderSummary { KitchenOrder = cooking }.IsInProgress());
            Assert.True(new QueueOrderSummary { KitchenOrder = ready }.IsReady());
            Assert.False(new QueueOrderSummary { KitchenOrder = served }.IsReady());
        }

        [Fact]
        public void ClientTags_AreStoredInOrderExternalData()
        {
            var host = new TestHost();
            var order = host.AddOrder(1);
            var externalData = host.NewExternalDataService(Logger);
            var guest = Guid.NewGuid();

            order.AddClientTag(externalData, "vip", guest);

            Assert.Equal("vip", order.GetClientTag(externalData, guest));
            Assert.True(order.IsTagExists(externalData, guest));
            Assert.False(order.IsTagExists(externalData, Guid.NewGuid()));
            // Reading the raw external data shows the tag is kept on the order itself, under
            // ClientTag_ followed by the guest id.
            Assert.Equal("vip", host.Operations.TryGetOrderExternalDataByKey(order, $"ClientTag_{guest}"));
        }

        [Fact]
        public void IsMainTerminal_ComparesHostWithGroupMain_AndIsCached()
        {
            var main = new TestHost().Operations;
            var terminal = new Terminal(Guid.NewGuid(), "Касса 2");
            // The secondary service runs on another terminal, but its group names the main host's
            // terminal as main.
            var secondary = new InMemoryOperationService(main.HostRestaurant, terminal,
                new TerminalsGroup(Guid.NewGuid(), "Группа", main.HostTerminal), "GuestScreen", 1);
            var cache = TestHost.NewCache();

            Assert.True(TerminalHelper.IsMainTerminal(main, cache));
            // Shares the cache filled by the previous call and gets the cached true; with a fresh
            // cache the next line does the real comparison and gets false.
            Assert.True(TerminalHelper.IsMainTerminal(secondary, cache));
            Assert.False(TerminalHelper.IsMainTerminal(secondary, TestHost.NewCache()));
        }

        [Fact]
        public void SyncLastCallExecutor_RunsFirst_ThenOnlyTheLastWaiting_EvenAfterAFailure()
        {
            var log = new LogCollector();
            var executor = new SyncLastCallExecutor(log.Logger, "Test");
            var started = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var done = new ManualResetEventSlim();
            var runs = new List<string>();

            executor.Execute(() => { started.Set(); release.Wait(); throw new InvalidOperationException("first failed"); }, "first");
            // Waiting for started ensures second and third are queued while first is still blocked
            // on release.
            started.Wait();
            executor.Execute(() => runs.Add("second"), "second");
            executor.Execute(() => { runs.Add("third"); done.Set(); }, "third");
            // Releasing lets first throw; second has been replaced by third, so only third runs
            // and sets done.
            release.Set();

            Assert.True(done.Wait(TimeSpan.FromSeconds(5)));
            // The exception from first is expected in the log.
            Eventually(() => log.Contains("first failed"), "failure logged");
            Assert.Equal(new[] { "third" }, runs);
        }
    }
}
