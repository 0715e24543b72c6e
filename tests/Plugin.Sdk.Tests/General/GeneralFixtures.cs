/*
 * Supplies shared fixtures for the General tests: fixed constants, a settings type with two
 * configuration services derived from the SDK bases, and an Autofac builder preloaded with the
 * registrations SDK services depend on. TerminalInfo gives every call a fresh temp config
 * directory, so file-backed state such as the local cache database does not carry over between
 * tests.
 */
using System;
using System.IO;
using Autofac;
using LazyCache;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Tests.General
{
    /// <summary>
    /// Fixed IGeneralConstantsService values; ComponentKey is what the Sentry event test reads back
    /// as the plugin tag.
    /// </summary>
    public class TestConstants : IGeneralConstantsService
    {
        public string ComponentKey { get; set; } = "sdk-tests";
        public string ComponentToken { get; set; } = "token";
        public string ReleaseVersion { get; set; } = "1.0.0";
        public string ReleaseType { get; set; } = "debug";
        public string SentryDsn { get; set; } = "http://public@localhost:5195/1";
        public string? IikoUserPin { get; set; }
        public int PluginLicenseModuleId { get; set; } = 21016318;
    }

    /// <summary>
    /// Settings type used in the serialization round trips and returned as the default config by
    /// both services below.
    /// </summary>
    public class ScreenSettings
    {
        public string Title { get; set; } = "default";
        public int Columns { get; set; } = 1;
    }

    public class ScreenSettingsService : ConfigurationService<ScreenSettings>
    {
        public ScreenSettingsService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
            : base(generalTerminal, appCache, logger)
        {
        }

        protected override string ConfigFileName => "screen_settings.xml";

        protected override ScreenSettings GetDefaultConfig() => new ScreenSettings();
    }

    public class RemoteScreenSettingsService : RemoteConfigurationService<ScreenSettings>
    {
        public RemoteScreenSettingsService(ITerminalService terminalService, GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
            : base(terminalService, generalTerminal, appCache, logger)
        {
        }

        protected override ScreenSettings GetDefaultConfig() => new ScreenSettings();
    }

    internal static class GeneralFixtures
    {
        /// <summary>
        /// Both ids are random, so tests that seed org-structure records must key them to this
        /// instance's TerminalsGroupId; FrontVersion is the value expected as a Sentry tag.
        /// </summary>
        public static GeneralTerminalInfo TerminalInfo() => new GeneralTerminalInfo
        {
            TerminalId = Guid.NewGuid(),
            TerminalsGroupId = Guid.NewGuid(),
            FrontVersion = "8.9.0",
            ConfigsDirectoryPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "plugin-sdk-tests", Guid.NewGuid().ToString("N"), "Config")).FullName
        };

        /// <summary>Построитель с тем, что в плагине регистрируют хост и BaseEntryPoint: константы, терминал, кэш, логгер</summary>
        public static ContainerBuilder Builder(GeneralTerminalInfo terminalInfo, IGeneralConstantsService constants = null)
        {
            var builder = new ContainerBuilder();
            // A caller-supplied constants object replaces the default TestConstants; every
            // registration is an instance, so all resolved services share one cache and one
            // logger.
            builder.RegisterInstance(constants ?? new TestConstants()).As<IGeneralConstantsService>();
            builder.RegisterInstance(terminalInfo);
            builder.RegisterInstance(new CachingService()).As<IAppCache>();
            builder.RegisterInstance(TestHelpers.Logger).As<ILogger>();
            return builder;
        }
    }
}
