/*
 * Drives a terminal service from TestHelpers against the test cloud. Configuration pushed through
 * UpdateConfigAsync must reach both kinds of subscriber once the queue connection exists, an empty
 * cloud config makes the terminal upload its own, and attribute updates are read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.TerminalServiceSdk
{
    public class ConfigurationTests
    {
        public class ScreenConfig
        {
            public string Title { get; set; } = "default";
            public int? Columns { get; set; } = 1;
        }

        [Fact]
        public async Task ConfigUpdateFromCloud_ReachesTypedAndDiffSubscribers()
        {
            // A unique component key keeps each test's terminal and stored config apart from other
            // tests.
            var (service, _, _) = CreateTerminalService(UniqueKey("config"));
            var current = new ScreenConfig { Title = "local", Columns = null };
            ScreenConfig typed = null;
            ScreenConfig diffed = null;
            service.SubscribeUpdateConfiguration<ScreenConfig>(config => typed = config);
            // This overload takes a getter for the live object; pushed values are applied onto
            // that same instance, so Columns goes from null to 4 and the callback receives current
            // itself.
            service.SubscribeUpdateConfiguration(() => current, config => diffed = config);
            // Updates arrive over the message queue, so both connections are made before anything
            // is pushed.
            await service.ConnectAsync();
            await service.ConnectWithMqAsync();

            await service.UpdateConfigAsync(new ScreenConfig { Title = "cloud", Columns = 4 });

            Eventually(() => typed?.Title == "cloud" && diffed != null, "config update arrived");
            Assert.Same(current, diffed);
            Assert.Equal("cloud", current.Title);
            Assert.Equal(4, current.Columns);
            var stored = (await service.Client.GetTerminalAsync()).Configs.Single();
            Assert.Equal("cloud", (string)stored.data.Title);
            service.Disconnect();
        }

        [Fact]
        public async Task EmptyConfigFromCloud_MakesTerminalUploadItsOwn()
        {
            var (service, _, _) = CreateTerminalService(UniqueKey("empty-config"));
            var current = new ScreenConfig { Title = "mine", Columns = 3 };
            service.SubscribeUpdateConfiguration(() => current, _ => { });
            await service.ConnectAsync();
            await service.ConnectWithMqAsync();

            await service.UpdateConfigAsync(new JObject());

            // The stored config ends up with the terminal's local title, which shows the terminal
            // replaced the empty one.
            Eventually(() => (string)service.Client.GetTerminalAsync().Result.Configs.Single().data.Title == "mine", "terminal uploaded its config");
            service.Disconnect();
        }

        [Fact]
        public async Task UpdatedAttributes_AreReadBack()
        {
            var (service, _, _) = CreateTerminalService(UniqueKey("attributes"));
            await service.ConnectAsync();

            await service.UpdateAttributesAsync(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Test.Floor", "2") });
            // The second write to the same key replaces the first, so 3 is read back.
            await service.UpdateAttributesAsync(new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Test.Floor", "3") });

            var attributes = await service.GetAttributesAsync();
            Assert.Equal("3", attributes.Single(item => item.Key == "Test.Floor").Value);
        }
    }
}
