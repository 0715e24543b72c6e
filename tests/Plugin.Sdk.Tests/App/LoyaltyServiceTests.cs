/*
 * Tests LoyaltyService against an in-memory front host where a second plugin, named Loyalty and
 * created with the same module id, plays the loyalty side through external operations under the
 * GuestScreenLoyalty service name. Start builds an org structure whose unit may carry an
 * electronic_queue attribute, a guest screen configuration service on its own component key, and
 * the service under test. The tests then edit the returned config object in place and register
 * loyalty operations afterwards, so the service is expected to see both at call time. Services,
 * containers and operation registrations go into _disposables and are disposed after each test.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Clients.OrgStructure.Client;
using Clients.OrgStructure.Models;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Operations;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Tests.General;
using Plugin.Sdk.Tests.V8;
using Resto.Front.Api;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.App
{
    /// <summary>
    /// Сервис лояльности гостевого экрана на заглушке iikoFront; плагин лояльности — другой плагин того же модуля лицензии
    /// </summary>
    public sealed class LoyaltyServiceTests : IDisposable
    {
        private const string Service = "GuestScreenLoyalty";
        private static readonly int ModuleId = new GeneralConstantsService().PluginLicenseModuleId;

        private readonly TestHost _host = new TestHost();
        private readonly LogCollector _log = new LogCollector();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        /// <summary>
        /// The plugin side that registers operations and calls UpdateContext; it shares the host
        /// with the guest screen side created in Start.
        /// </summary>
        private readonly InMemoryOperationService _loyaltyPlugin;
        /// <summary>
        /// The object returned by the configuration service; tests edit it after Start and expect
        /// the service to act on the edits.
        /// </summary>
        private GuestScreenConfig _config;

        public LoyaltyServiceTests()
        {
            _loyaltyPlugin = _host.Operations.ForPlugin("Loyalty", ModuleId);
        }

        /// <summary>
        /// Disposes in the order added: for each Start, the service first, then the org structure
        /// container.
        /// </summary>
        public void Dispose() => _disposables.ForEach(item => item.Dispose());

        private LoyaltyService Start(string restaurantAttribute = null)
        {
            var terminalInfo = GeneralFixtures.TerminalInfo();
            var container = OrgStructureTests.Start(terminalInfo, client =>
            {
                var unit = new OrgStructureRecord { Id = Guid.NewGuid(), Name = "Unit" };
                if (restaurantAttribute != null) unit.Attributes["electronic_queue"] = restaurantAttribute;
                client.SaveRecord(unit);
                client.SaveRecord(new OrgStructureRecord { Id = terminalInfo.TerminalsGroupId, ParentId = unit.Id, Name = "Group" });
            });
            var orgStructure = container.Resolve<IOrgStructureContext>();
            // Waits for the org structure to load so the restaurant attribute is in place before
            // any call.
            Eventually(() => orgStructure.Current.IsAvailable, "org structure loaded");

            // A unique component key keeps this configuration apart from other tests' records in
            // the cloud.
            var configuration = new GuestScreenConfigurationService(CreateTerminalService(UniqueKey("guest-screen")).Service, terminalInfo, TestHost.NewCache(), _log.Logger);
            _config = configuration.Get();
            // These two values are what later assertions look for as configured texts.
            _config.UiConstants.Promotions = new List<string> { "Кофе в подарок" };
            _config.UiConstants.AnonymousQrData = "https://loyalty.example/join";

            var service = new LoyaltyService(configuration, new GeneralConstantsService(), _host.Operations.ForPlugin("GuestScreen", ModuleId),
                TestHost.NewCache(), orgStructure, _log.Logger);
            _disposables.Add(service);
            _disposables.Add(container);
            return service;
        }

        private void RegisterLoyaltyOperation<TIn, TOut>(string operation, Func<(TIn, string, int, Guid), TOut> handler)
        {
            // The handler gets a tuple whose first item is the operation's input; the registration
            // is disposed with the test.
            _disposables.Add(_loyaltyPlugin.RegisterExternalOperation(Service, operation, handler, _log.Logger, true));
        }

        [Fact]
        public void GetLoyaltyContext_FollowsLoyaltySwitch_AndAppliesConfiguredTexts()
        {
            var service = Start();
            var orderId = Guid.NewGuid();

            // With loyalty off, promotions still come from the config, but the anonymous QR data
            // is withheld.
            var off = service.GetLoyaltyContext(orderId);
            Assert.Equal(new[] { "Кофе в подарок" }, off.Promotions);
            Assert.Null(off.AnonymousQrData);

            _config.LoyaltySettings.LoyaltyEnabled = true;
            Assert.Equal("https://loyalty.example/join", service.GetLoyaltyContext(orderId).AnonymousQrData);

            var askedFor = Guid.Empty;
            RegisterLoyaltyOperation<Guid, LoyaltyData>("GetLoyaltyData", call =>
            {
                askedFor = call.Item1;
                return new LoyaltyData { AnonymousGreetingText = "от плагина", Promotions = new List<string> { "от плагина" } };
            });
            var on = service.GetLoyaltyContext(orderId);

            // The plugin is asked with the order id, yet its greeting and promotions are not used:
            // the greeting and the single promotion shown are the configured ones.
            Assert.Equal(orderId, askedFor);
            Assert.Equal("Добро пожаловать!", on.AnonymousGreetingText);
            Assert.Equal(new[] { "Кофе в подарок" }, on.Promotions);
        }

        [Fact]
        public void ResolveLoyaltyTag_TakesActiveTagWithLowestOrder_RestaurantAttributeWins_AndCachesRawTags()
        {
            // Restaurant tags: gold with sortOrder 2, vip with 1, and off with 0 but inactive.
            var service = Start("{\"shared\":{\"loyalty\":{\"tags\":{\"gold\":{\"active\":true,\"sortOrder\":2},\"vip\":{\"active\":true,\"sortOrder\":1},\"off\":{\"active\":false,\"sortOrder\":0}}}}}");
            // The local list holds only silver; because the restaurant attribute has tags, it is
            // expected to be ignored.
            _config.ElectronicQueue.Loyalty = new LoyaltyTagsSettings
            {
                Tags = new Dictionary<string, LoyaltyTagSettingsItem> { ["silver"] = new LoyaltyTagSettingsItem { Active = true } }
            };
            var calls = 0;
            RegisterLoyaltyOperation<Guid, string[]>("GetClientTags", _ =>
            {
                calls++;
                return new[] { "silver", "gold", "vip", "off" };
            });
            var client = Guid.NewGuid();

            // An empty client id gives null without calling the operation.
            Assert.Null(service.ResolveLoyaltyTag(Guid.Empty));
            // Of the client's tags, silver has no restaurant entry and off is inactive, so vip,
            // with the lowest sortOrder among the active ones, is picked.
            Assert.Equal("vip", service.ResolveLoyaltyTag(client));
            Assert.Equal("vip", service.ResolveLoyaltyTag(client));
            // One call in total: the empty id made none, and the repeated lookup used the cached
            // tags.
            Assert.Equal(1, calls);
        }

        [Theory]
        [InlineData(null)]                                   // атрибута нет
        [InlineData("{\"other\":{}}")]                       // без shared
        [InlineData("{broken")]                              // не разобран
        public void ResolveLoyaltyTag_FallsBackToLocalTags(string restaurantAttribute)
        {
            var service = Start(restaurantAttribute);
            _config.ElectronicQueue.Loyalty = new LoyaltyTagsSettings
            {
                Tags = new Dictionary<string, LoyaltyTagSettingsItem> { ["silver"] = new LoyaltyTagSettingsItem { Active = true } }
            };
            RegisterLoyaltyOperation<Guid, string[]>("GetClientTags", _ => new[] { "silver" });

            Assert.Equal("silver", service.ResolveLoyaltyTag(Guid.NewGuid()));
            // Each case falls back to the local silver tag; only the unparseable attribute is
            // expected to log the parse failure.
            Assert.Equal(restaurantAttribute == "{broken", _log.Contains("не разобран"));
        }

        [Fact]
        public void ResolveLoyaltyTag_WithoutOperationOrCommonTag_GivesNull_AndCachesNothing()
        {
            var service = Start();
            _config.ElectronicQueue.Loyalty = new LoyaltyTagsSettings
            {
                Tags = new Dictionary<string, LoyaltyTagSettingsItem> { ["silver"] = new LoyaltyTagSettingsItem { Active = true } }
            };
            var silverClient = Guid.NewGuid();
            var bronzeClient = Guid.NewGuid();

            // No GetClientTags operation is registered yet, so the answer is null.
            Assert.Null(service.ResolveLoyaltyTag(silverClient));
            RegisterLoyaltyOperation<Guid, string[]>("GetClientTags", call => call.Item1 == bronzeClient ? new[] { "bronze" } : new[] { "silver" });

            // Пока операции не было, для гостя ничего не закешировано
            Assert.Equal("silver", service.ResolveLoyaltyTag(silverClient));
            // bronze matches no active tag, so it gives null even though the operation answered.
            Assert.Null(service.ResolveLoyaltyTag(bronzeClient));
        }

        [Fact]
        public void UpdateContext_FromLoyaltyPlugin_PublishesWithConfiguredTexts_OnlyWhenLoyaltyOn()
        {
            var service = Start();
            var published = new List<LoyaltyData>();
            service.LoyaltyChanged.Subscribe(published.Add);
            var update = (new LoyaltyData { ClientGreetingMessage = "от плагина" }, "path", 1, Guid.NewGuid());

            var answer = _loyaltyPlugin.CallExternalOperation<(LoyaltyData, string, int, Guid), object>(ModuleId, Service, "UpdateContext", update, _log.Logger, true);
            // With loyalty off, nothing is published and the answer carries the configured
            // promotion text.
            Assert.Empty(published);
            Assert.Contains("Кофе в подарок", answer.ToString());

            _config.LoyaltySettings.LoyaltyEnabled = true;
            answer = _loyaltyPlugin.CallExternalOperation<(LoyaltyData, string, int, Guid), object>(ModuleId, Service, "UpdateContext", update, _log.Logger, true);

            // With loyalty on the answer is OK and exactly one update is published, its client
            // greeting replaced by the configured one.
            Assert.Equal("OK", answer);
            Assert.Equal("Здравствуйте!", Assert.Single(published).ClientGreetingMessage);
        }
    }
}
