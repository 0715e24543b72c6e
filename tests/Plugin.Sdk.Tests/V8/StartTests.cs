/*
 * Starts the example plugin the way iikoFront would. TestHost fills PluginContext first, then
 * reflection creates the plugin, so its constructor does the whole start-up. The first test checks
 * that start-up reads host data and registers one payment processor and one cheque-task processor.
 * It also checks the plugin connects to the stub's queue and sends an event to the stub's Sentry
 * endpoint, and that Dispose undoes all of this. The second test starts without the plugin user
 * and expects the failure to surface with no processors left registered.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Plugin.Sdk.Example;
using Resto.Front.Api.Data.Assortment;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.V8
{
    public class StartTests
    {
        /// <summary>
        /// Counts exact occurrences of {"message":"&lt;message&gt;"} in the stub's raw event list.
        /// Regex.Escape keeps the braces and quotes literal, and the doubled braces in the
        /// interpolated string produce single ones.
        /// </summary>
        private static int CountSentryEvents(string message)
        {
            var events = new WebClient { Encoding = Encoding.UTF8 }.DownloadString($"{CloudServer}/sentry/events");
            return Regex.Matches(events, Regex.Escape($"{{\"message\":\"{message}\"}}")).Count;
        }

        [Fact]
        public void Start_AsHostCreatesPlugin_RunsIt_ConnectsTerminal_RegistersProcessors_AndDisposeEndsAll()
        {
            var host = new TestHost();
            host.Operations.AddProduct(new Product("1001", "Капучино", true, host.Hall));
            host.AddOrder(1);
            var log = host.SetPluginContext();
            // The count is taken before start, and the test later waits for it to rise above this
            // baseline.
            var sentryEvents = CountSentryEvents("ExamplePluginStarted");

            // Activator.CreateInstance runs the plugin's constructor, which performs the start-up
            // checked below.
            var plugin = (Resto.Front.Api.IFrontPlugin)Activator.CreateInstance(typeof(ExamplePlugin));

            // Run плагина взял данные хоста через сервисы SDK и писал в журнал iikoFront
            Assert.True(log.Contains("Продукт по артикулу \"1001\": \"Капучино\""));
            Assert.True(log.Contains("Внешние данные заказа №1: в заказе «\"Гость просил без сахара\"»"));
            Assert.True(log.Contains("Start project:\"plugin-sdk-example\""));
            Assert.IsType<ExamplePaymentProcessor>(Assert.Single(host.Operations.PaymentProcessors));
            Assert.IsType<ExampleChequeTaskProcessor>(Assert.Single(host.Operations.ChequeTaskProcessors));
            // The queue connection and the Sentry delivery finish in the background, so they are
            // polled instead of asserted at once.
            Eventually(() => log.Contains("[RabbitMQ] Успешное подключение к очереди"), "терминал подключается к облаку");
            Eventually(() => CountSentryEvents("ExamplePluginStarted") > sentryEvents, "событие доходит до Sentry по DSN констант");

            plugin.Dispose();

            Assert.Empty(host.Operations.PaymentProcessors);
            Assert.Empty(host.Operations.ChequeTaskProcessors);
            Assert.True(log.Contains("[RabbitMQ] Отключение выполнено."));
            // HostLog prefixes error entries with ERROR, so this rejects any error logged during
            // start or dispose.
            Assert.DoesNotContain(log.Messages, message => message.Contains("ERROR"));
        }

        [Fact]
        public void Start_WithUnknownPluginUserPin_FailsAndEndsWhatStarted()
        {
            // No user is added for the plugin PIN, so authorisation fails during start-up.
            var host = new TestHost(withPluginUser: false);
            var log = host.SetPluginContext();

            // Reflection wraps the constructor's exception in TargetInvocationException; the real
            // cause is in InnerException.
            var error = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(typeof(ExamplePlugin)));

            Assert.Contains("Не удалось авторизовать пользователя плагина по PIN", error.InnerException!.ToString());
            Assert.True(log.Contains("ERROR Plugin start failed"));
            // After the failed start, the host must hold no processors of either kind.
            Assert.Empty(host.Operations.PaymentProcessors);
            Assert.Empty(host.Operations.ChequeTaskProcessors);
        }
    }
}
