/*
 * Runs terminal tasks through the test cloud: handlers are subscribed by method name, a task is
 * created for the terminal, and the test polls its stored status. The cases cover delivery over
 * the queue with completion from inside the handler, in-process tasks handed over in the connect
 * answer without repeats, expiry and the built-in ping, and bulk creation by attribute filter with
 * and without offline terminals.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Models.Terminals;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.TerminalServiceSdk
{
    public class TaskTests
    {
        public class Order
        {
            public string Number { get; set; }
        }

        [Fact]
        public async Task CreatedTask_ReachesItsHandlerOnce_AndCompletes()
        {
            var componentKey = UniqueKey("tasks");
            var (service, _, _) = CreateTerminalService(componentKey);
            var received = new List<TerminalTask<Order>>();
            var otherCalls = 0;
            // The handler completes the task itself with a result built from the payload; Wait
            // blocks the handler until the completion is sent.
            service.SubscribeTaskCreated<Order>("print_order", task =>
            {
                lock (received) received.Add(task);
                service.TaskCompleteAsync(task.Id, TerminalTaskStatus.Success, new Order { Number = "done-" + task.Payload.Number }).Wait();
            });
            // A handler for another method must never fire, which shows dispatch goes by method
            // name.
            service.SubscribeTaskCreated<object>("other_method", _ => Interlocked.Increment(ref otherCalls));
            var terminal = await service.ConnectAsync();
            await service.ConnectWithMqAsync();

            var created = await service.CreateTaskAsync(terminal.Id, componentKey, "print_order", new Order { Number = "42" });

            // Delivery and completion are asynchronous, so the status is polled; the stored result
            // then holds done-42 from the handler.
            Eventually(() => service.GetTaskAsync<Order>(created.Id).Result.Status == TerminalTaskStatus.Success, "task completed");
            var stored = await service.GetTaskAsync<object>(created.Id);
            Assert.Contains("done-42", stored.Result.ToString());
            Assert.Single(received);
            Assert.Equal("42", received[0].Payload.Number);
            Assert.Equal(0, otherCalls);
            service.Disconnect();
        }

        [Fact]
        public async Task InProcessTasks_FromConnectAnswer_ReachHandlerOnce()
        {
            var componentKey = UniqueKey("inprocess");
            var (service, _, _) = CreateTerminalService(componentKey);
            var calls = 0;
            service.SubscribeTaskCreated<Order>("print_order", _ => Interlocked.Increment(ref calls));
            var terminal = await service.ConnectAsync();

            // Терминал ещё без очереди: задача остаётся InProcess и приходит в ответе подключения
            var created = await service.CreateTaskAsync(terminal.Id, componentKey, "print_order", new Order { Number = "7" });
            await service.ConnectAsync(forced: true);
            Eventually(() => calls == 1, "in-process task reached its handler");

            // A second forced reconnect must not dispatch the task again: calls stays 1 after the
            // pause, and the status stays InProcess because this handler never completes it.
            await service.ConnectAsync(forced: true);
            Thread.Sleep(300);
            Assert.Equal(1, calls);
            Assert.Equal(TerminalTaskStatus.InProcess, (await service.GetTaskAsync<Order>(created.Id)).Status);
        }

        [Fact]
        public async Task ExpiredTask_IsFailed_WithoutHandler_AndPingIsAnswered()
        {
            var componentKey = UniqueKey("expired");
            var (service, _, _) = CreateTerminalService(componentKey);
            var calls = 0;
            service.SubscribeTaskCreated<Order>("print_order", _ => Interlocked.Increment(ref calls));
            var terminal = await service.ConnectAsync();
            await service.ConnectWithMqAsync();

            // A relative expiration of 0 makes the task expire at once, so it is marked Failed
            // without reaching the handler.
            var expired = await service.CreateTaskAsync(terminal.Id, componentKey, "print_order", new Order(), relative_expiration: 0);
            Eventually(() => service.GetTaskAsync<Order>(expired.Id).Result.Status == TerminalTaskStatus.Failed, "expired task failed");
            Assert.Equal(0, calls);

            // No handler is subscribed for ping, yet it is answered with Success, and with sync
            // the returned task already carries the final status.
            var ping = await service.CreateTaskAsync(terminal.Id, componentKey, "ping", new object(), sync: true);
            Assert.Equal(TerminalTaskStatus.Success, ping.Status);
            service.Disconnect();
        }

        [Fact]
        public async Task BulkTask_GoesToMatchingTerminals_AndLastTasksAreListed()
        {
            var componentKey = UniqueKey("bulk");
            var group = Guid.NewGuid().ToString();
            // online connects with the queue, offline never calls ConnectWithMqAsync, and stranger
            // has a different Test.Group value, so the filter matches only the first two.
            var online = CreateTerminalService(componentKey, attributes: new Dictionary<string, object> { ["Test.Group"] = group }).Service;
            var offline = CreateTerminalService(componentKey, attributes: new Dictionary<string, object> { ["Test.Group"] = group }).Service;
            var stranger = CreateTerminalService(componentKey, attributes: new Dictionary<string, object> { ["Test.Group"] = "other" }).Service;
            var onlineTerminal = await online.ConnectAsync();
            await online.ConnectWithMqAsync();
            var offlineTerminal = await offline.ConnectAsync();
            await stranger.ConnectAsync();
            var filter = new TerminalFilter { Attributes = new Dictionary<string, string> { ["Test.Group"] = group } };
            var tasks = new List<TerminalTaskBody<object>> { new TerminalTaskBody<object> { Method = "bulk_method", Payload = new Order { Number = "b1" } } };

            // Without includeOfflineComponent only the terminal with a queue connection gets the
            // task; with it the offline one is added, and stranger is never included.
            Assert.Equal(new[] { onlineTerminal.Id }, await online.BulkCreateTaskAsync(componentKey, filter, tasks));
            var all = await online.BulkCreateTaskAsync(componentKey, filter, tasks, includeOfflineComponent: true);
            Assert.Equal(new[] { onlineTerminal.Id, offlineTerminal.Id }, all);

            // online received both bulk tasks, but the count of 1 limits the list to one; offline
            // received only the second, so it has exactly one.
            var last = await online.GetLastReceivedTasksAsync<Order>(1, "bulk_method");
            Assert.Single(last);
            Assert.Equal("b1", last[0].Payload.Number);
            Assert.Single(await offline.GetLastReceivedTasksAsync<Order>(10, "b1"));
            online.Disconnect();
        }
    }
}
