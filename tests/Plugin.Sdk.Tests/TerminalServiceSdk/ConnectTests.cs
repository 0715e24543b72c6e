using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TerminalService.Sdk.Exceptions;
using TerminalService.Sdk.Helpers;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.TerminalServiceSdk
{
    public class ConnectTests
    {
        [Fact]
        public async Task Connect_RegistersTerminal_HandsConfig_AndOpensQueue()
        {
            var (service, cache, configuration) = CreateTerminalService(UniqueKey("connect"),
                attributes: new Dictionary<string, object> { ["Test.Missing"] = null, ["Test.Restaurant"] = "Central" });

            var first = await service.ConnectAsync();
            Assert.True(service.IsConnected);
            // ConnectAsync alone does not open the message queue; that takes ConnectWithMqAsync
            Assert.False(service.IsMqConnectionOpen);
            // The terminal number from the answer is kept in the cache, where TerminalInfoHelper
            // reads it
            Assert.Equal(first.Number, TerminalInfoHelper.GetTerminalNumber(cache, Logger));
            Assert.True(first.Number > 0);

            var attributes = await service.GetAttributesAsync();
            Assert.Contains(attributes, item => item.Key == "Test.Restaurant" && item.Value == "Central");
            Assert.DoesNotContain(attributes, item => item.Key == "Test.Missing");
            Assert.Contains(attributes, item => item.Key == "Device.DeviceGuid" && item.Value == configuration.DeviceGuid.ToString());

            // Конфигурация из ответа подключения уходит подписчикам
            await service.UpdateConfigAsync(new JObject { ["Greeting"] = "Hello" });
            JObject received = null;
            // Subscribing after the update and reconnecting with forced checks that the stored
            // config reaches a new subscriber; a plain connect would return the cached answer
            service.SubscribeUpdateConfiguration<JObject>(config => received = config);
            var second = await service.ConnectAsync(forced: true);
            // The same device guid and component key keep the terminal id across reconnects
            Assert.Equal(first.Id, second.Id);
            Assert.Equal("Hello", (string)received?["Greeting"]);

            await service.ConnectWithMqAsync();
            Assert.True(service.IsMqConnectionOpen);
            Assert.True(service.IsConnected);

            service.Disconnect();
            Assert.False(service.IsMqConnectionOpen);
            Assert.False(service.IsConnected);
        }

        [Fact]
        public async Task Connect_WithEmptyDeviceGuid_IsRefused()
        {
            var (service, _, _) = CreateTerminalService(UniqueKey("empty"), Guid.Empty);

            var error = await Assert.ThrowsAsync<TerminalConnectException>(() => service.ConnectAsync());
            Assert.Equal(TerminalConnectException.EmptyDeviceGuidMessage, error.Message);

            // After a refused connect, opening the queue does not throw and leaves both flags
            // false
            await service.ConnectWithMqAsync();
            Assert.False(service.IsConnected);
            Assert.False(service.IsMqConnectionOpen);
        }

        [Fact]
        public async Task Connect_AnswerIsCachedUntilForcedOrCleared()
        {
            var (service, _, configuration) = CreateTerminalService(UniqueKey("cache"));
            var first = await service.Client.ConnectAsync(new List<KeyValuePair<string, string>>());

            Assert.Same(first, await service.Client.ConnectAsync(new List<KeyValuePair<string, string>>()));
            Assert.NotSame(first, await service.Client.ConnectAsync(new List<KeyValuePair<string, string>>(), forced: true));

            var cached = await service.Client.ConnectAsync(new List<KeyValuePair<string, string>>());
            // The cache is cleared per device guid and component key
            service.Client.ClearConnectCache(configuration.DeviceGuid, configuration.ComponentKey);
            Assert.NotSame(cached, await service.Client.ConnectAsync(new List<KeyValuePair<string, string>>()));
        }
    }
}
