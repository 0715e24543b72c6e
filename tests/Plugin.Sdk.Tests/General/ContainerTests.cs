/*
 * Tests the SDK's Autofac extensions: registering services by interface, the terminal service
 * components with their device GUID, attributes and server, creation of classes marked Precreation
 * at start, and plugin user credentials with a fallback. The small types at the top are what these
 * tests register and resolve. The terminal service test rewrites the machine-wide device context
 * file and puts it back afterwards.
 */
using System;
using System.IO;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Services;
using TerminalService.Sdk.Interfaces;
using Xunit;
using System.Collections.Generic;

namespace Plugin.Sdk.Tests.General
{
    public interface IGreetingService
    {
        string Greet();
    }

    public class GreetingService : IGreetingService
    {
        public string Greet() => "hello";
    }

    [Precreation]
    public class PrecreatedCounter
    {
        /// <summary>
        /// Static, so it keeps counting across tests; the test compares against the value read
        /// before building.
        /// </summary>
        public static int Created;

        public PrecreatedCounter() => Created++;
    }

    public class Credentials
    {
        public string Pin { get; set; }
        public string Error { get; set; }
    }

    public class ContainerTests
    {
        /// <summary>
        /// Machine-wide device context file from which the device GUID is read.
        /// </summary>
        private static readonly string ContextFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VersionControl", "data", "context");

        [Fact]
        public void RegisterServices_ByInterfaceName_AndConfigurationsAsSingletons()
        {
            using var container = GeneralFixtures.Builder(GeneralFixtures.TerminalInfo())
                .RegisterServices(typeof(ContainerTests).Assembly).Build();

            Assert.Equal("hello", container.Resolve<IGreetingService>().Greet());
            // The same instance on two resolves: configurations are singletons, and
            // ScreenSettingsService is the one bound to ConfigurationService<ScreenSettings>.
            Assert.Same(container.Resolve<ConfigurationService<ScreenSettings>>(), container.Resolve<ConfigurationService<ScreenSettings>>());
            Assert.IsType<ScreenSettingsService>(container.Resolve<ConfigurationService<ScreenSettings>>());
            // Only the interface is registered, not the concrete class.
            Assert.False(container.IsRegistered<GreetingService>());
        }

        [Fact]
        public void TerminalServiceComponents_TakeDeviceGuidAttributesAndServer()
        {
            // The file's bytes are kept so the finally block can restore them, or leave the file
            // absent when it did not exist.
            var saved = File.Exists(ContextFile) ? File.ReadAllBytes(ContextFile) : null;
            try
            {
                var terminalInfo = GeneralFixtures.TerminalInfo();
                var builder = GeneralFixtures.Builder(terminalInfo)
                    .RegisterTerminalServiceComponents(_ => new Dictionary<string, string> { ["Extra"] = "1" });
                // Builds a separate container with the given release type and returns its
                // configuration; only its values are read after the scope is disposed.
                ITerminalServiceConfiguration Configuration(string releaseType)
                {
                    var constantsBuilder = GeneralFixtures.Builder(terminalInfo, new TestConstants { ReleaseType = releaseType })
                        .RegisterTerminalServiceComponents(_ => new Dictionary<string, string>());
                    using var scope = constantsBuilder.Build();
                    return scope.Resolve<ITerminalServiceConfiguration>();
                }

                using (var container = builder.Build())
                {
                    var configuration = container.Resolve<ITerminalServiceConfiguration>();
                    // The device GUID is the one the device service reads from the context file,
                    // and it is not empty.
                    Assert.Equal(container.Resolve<IDeviceService>().TryReadDeviceGuidFromContext(), configuration.DeviceGuid);
                    Assert.NotEqual(Guid.Empty, configuration.DeviceGuid);
                    Assert.Equal("1", configuration.Attributes["Extra"]);
                    // Besides the extra attribute, the terminal id and the app version are added
                    // under their own keys.
                    Assert.Equal(terminalInfo.TerminalId, configuration.Attributes["Iiko.Terminal.Id"]);
                    Assert.Equal("1.0.0-debug", configuration.Attributes["App.sdk-tests.Version"]);
                    Assert.Equal("http://localhost:5195", configuration.Server);
                }

                // The debug release type points to the local cloud, the release type to the
                // production server.
                Assert.Equal("https://terminals.platform.example", Configuration("release").Server);

                // Нечитаемый context: идентификатором устройства становится id терминала
                File.WriteAllBytes(ContextFile, new byte[] { 1, 2, 3 });
                Assert.Equal(terminalInfo.TerminalId, Configuration("debug").DeviceGuid);
            }
            finally
            {
                // Delete first so an absent file stays absent, then write back the saved bytes if
                // there were any.
                File.Delete(ContextFile);
                if (saved != null) File.WriteAllBytes(ContextFile, saved);
            }
        }

        [Fact]
        public void PrecreationAttribute_CreatesMarkedClassesAtStart()
        {
            var builder = GeneralFixtures.Builder(GeneralFixtures.TerminalInfo());
            // Registered as a single instance and never resolved, so only
            // CreateAllWithPrecreationAttribute can create it.
            builder.RegisterType<PrecreatedCounter>().SingleInstance();
            builder.RegisterType<GreetingService>();
            var before = PrecreatedCounter.Created;

            using var container = builder.Build().CreateAllWithPrecreationAttribute();

            // Exactly one creation.
            Assert.Equal(before + 1, PrecreatedCounter.Created);
        }

        [Fact]
        public void PluginUserCredentials_AuthenticateByPin_OrFallBackOnError()
        {
            // The pin from the constants goes to the first delegate.
            var builder = GeneralFixtures.Builder(GeneralFixtures.TerminalInfo(), new TestConstants { IikoUserPin = "1234" })
                .AddPluginUserCredentials(pin => new Credentials { Pin = pin }, (e, pin) => new Credentials { Pin = pin, Error = e.Message });
            using (var container = builder.Build())
            {
                Assert.Equal("1234", container.Resolve<Credentials>().Pin);
            }

            // When the first delegate throws, the second gets the exception and the pin; with no
            // pin set in the constants, the pin passed on is the text asserted below.
            builder = GeneralFixtures.Builder(GeneralFixtures.TerminalInfo())
                .AddPluginUserCredentials<Credentials>(pin => throw new InvalidOperationException("no user"), (e, pin) => new Credentials { Pin = pin, Error = e.Message });
            using (var container = builder.Build())
            {
                var credentials = container.Resolve<Credentials>();
                Assert.Equal("<IIKO_USER_PIN>", credentials.Pin);
                Assert.Equal("no user", credentials.Error);
            }
        }
    }
}
