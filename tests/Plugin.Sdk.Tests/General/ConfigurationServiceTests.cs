/*
 * Tests the two configuration services built on ScreenSettings: a local one kept as an XML file in
 * the terminal's configs directory, and a remote one that is also written to
 * general_plugin_config.json and kept in step with the cloud over HTTP and RabbitMQ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LazyCache;
using Newtonsoft.Json;
using TerminalService.Sdk.Enums;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.General
{
    public class ConfigurationServiceTests
    {
        [Fact]
        public void LocalConfiguration_LoadsDefault_SavesXml_CachesAndPublishes()
        {
            var terminalInfo = GeneralFixtures.TerminalInfo();
            var file = Path.Combine(terminalInfo.ConfigsDirectoryPath, "screen_settings.xml");
            var service = new ScreenSettingsService(terminalInfo, new CachingService(), Logger);
            var published = new List<ScreenSettings>();
            service.Changed.Subscribe(published.Add);

            // Get gives the default without writing a file; the file appears only on Save.
            Assert.Equal("default", service.Get().Title);
            Assert.False(File.Exists(file));

            var saved = new ScreenSettings { Title = "saved", Columns = 3 };
            service.Save(saved);

            Assert.Contains("<Title>saved</Title>", File.ReadAllText(file));
            // Save keeps the very instance in the cache and publishes it; a fresh service with its
            // own cache reads Columns 3 back from the file.
            Assert.Same(saved, service.Get());
            Assert.Same(saved, published[published.Count - 1]);
            Assert.Equal(3, new ScreenSettingsService(terminalInfo, new CachingService(), Logger).Get().Columns);

            File.WriteAllText(file, "<broken");
            // An unparseable file makes Load fall back to the default.
            Assert.Equal("default", service.Load().Title);
        }

        [Fact]
        public async Task RemoteConfiguration_StoresPushedConfig_UploadsOnSave_AndAnswersGetLocalConfig()
        {
            // A unique component key keeps this test's cloud configs and tasks apart.
            var componentKey = UniqueKey("remote-config");
            var (terminalService, cache, _) = CreateTerminalService(componentKey);
            var terminalInfo = GeneralFixtures.TerminalInfo();
            var file = Path.Combine(terminalInfo.ConfigsDirectoryPath, "general_plugin_config.json");
            var service = new RemoteScreenSettingsService(terminalService, terminalInfo, cache, Logger);
            var terminal = await terminalService.ConnectAsync();
            // The MQ connection is needed for the pushed config to reach the terminal.
            await terminalService.ConnectWithMqAsync();

            await terminalService.Client.UpdateConfigAsync(new ScreenSettings { Title = "from cloud", Columns = 5 });
            Eventually(() => File.Exists(file) && JsonConvert.DeserializeObject<ScreenSettings>(File.ReadAllText(file))?.Title == "from cloud", "pushed config saved");
            Assert.Equal(5, service.Get().Columns);

            service.Save(new ScreenSettings { Title = "local", Columns = 2 });
            // Saving locally is expected to upload the config to the cloud, read back as the
            // terminal's first config.
            Eventually(() => (string)terminalService.Client.GetTerminalAsync().Result.Configs[0].data.Title == "local", "config uploaded");

            // With sync the cloud waits for the task to finish, up to its lifetime or 30 seconds,
            // so status and result can be checked at once.
            var task = await terminalService.CreateTaskAsync(terminal.Id, componentKey, "get_local_config", new object(), sync: true);
            Assert.Equal(TerminalTaskStatus.Success, task.Status);
            Assert.Contains("local", task.Result.ToString());
            terminalService.Disconnect();
        }
    }
}
