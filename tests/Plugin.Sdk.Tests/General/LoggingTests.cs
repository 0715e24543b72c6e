/*
 * Checks the logger built by AddLogger end to end: each level is forwarded to its host callback
 * with a short bracketed prefix, and warnings and errors also reach the Sentry endpoint of
 * CloudServer, tagged with terminal and plugin data. SentryEvent polls that endpoint and is
 * internal, so other tests can reuse it. SentryEventService is checked the same way with its own
 * tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Autofac;
using Newtonsoft.Json.Linq;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Services;
using Serilog;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.General
{
    public class LoggingTests
    {
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Fetches all recorded events through Eventually until one whose JSON text contains the
        /// fragment appears, then returns it; because the JSON text is escaped, callers pass quotes
        /// as backslash-quote.
        /// </summary>
        internal static JObject SentryEvent(string text)
        {
            JObject found = null;
            Eventually(() =>
            {
                var events = JArray.Parse(Http.GetStringAsync($"{CloudServer}/sentry/events").Result);
                found = events.OfType<JObject>().FirstOrDefault(item => item.ToString().Contains(text));
                return found != null;
            }, $"Sentry event '{text}' arrived");
            return found;
        }

        [Fact]
        public void Logger_ReachesHostCallbacksByLevel_AndSentryWithTerminalTags()
        {
            var host = new List<string>();
            var terminalInfo = GeneralFixtures.TerminalInfo();
            var builder = GeneralFixtures.Builder(terminalInfo);
            // The dictionary factory adds Plugin=tests to every event's tags; each callback writes
            // a level label into host, so the list shows which callback each call reached.
            builder.AddLogger(() => new LoggerConfiguration(), _ => new Dictionary<string, string> { ["Plugin"] = "tests" },
                (message, exception) => host.Add($"error:{message}:{exception?.Message}"),
                message => host.Add($"warn:{message}"),
                message => host.Add($"info:{message}"),
                message => host.Add($"verbose:{message}"),
                message => host.Add($"debug:{message}"),
                message => host.Add($"fatal:{message}"));
            using var container = builder.Build();
            var logger = container.Resolve<ILogger>();
            var marker = Guid.NewGuid().ToString("N");

            logger.WithoutSentry().Warning("hidden {Marker}", marker);
            logger.Information("hello {Name}", "Anna");
            logger.Debug("details");
            logger.Warning("warning {Marker}", marker);
            logger.Error(new InvalidOperationException("boom"), "error {Marker}", marker);
            logger.ForContext(typeof(LoggingTests)).Information("typed");

            // Indexes follow the calls above: 0 hidden warning, 1 info, 2 debug, 3 warning, 4
            // error, 5 typed. Each message has a six-hex-digit bracket prefix, debug puts [DEBUG]
            // before it, and string arguments are rendered in quotes.
            Assert.Matches("^warn:\\[[0-9a-f]{6}\\] hidden", host[0]);
            Assert.Matches("^info:\\[[0-9a-f]{6}\\] hello \"Anna\"$", host[1]);
            Assert.Matches("^debug:\\[DEBUG\\] \\[[0-9a-f]{6}\\] details$", host[2]);
            Assert.EndsWith($"error \"{marker}\":boom", host[4]);
            Assert.Matches("^info:\\[[0-9a-f]{6}\\] typed$", host[5]);

            // TerminalId and FrontVersion come from the registered GeneralTerminalInfo, and Plugin
            // comes from the AddLogger dictionary.
            var error = SentryEvent($"error \\\"{marker}\\\"");
            Assert.Equal("error", (string)error["level"]);
            Assert.Equal(terminalInfo.TerminalId.ToString(), (string)error["tags"]["TerminalId"]);
            Assert.Equal("8.9.0", (string)error["tags"]["FrontVersion"]);
            Assert.Equal("tests", (string)error["tags"]["Plugin"]);
            Assert.Equal("warning", (string)SentryEvent($"warning \\\"{marker}\\\"")["level"]);
            // "hidden" записан первым: дошёл бы до Sentry раньше остальных
            Assert.DoesNotContain(JArray.Parse(Http.GetStringAsync($"{CloudServer}/sentry/events").Result), item => item.ToString().Contains($"hidden \\\"{marker}"));
        }

        [Fact]
        public void SentryEventService_TracksEventWithTags()
        {
            var constants = new TestConstants();
            var eventName = "order-closed-" + Guid.NewGuid().ToString("N");
            // The DSN is passed separately, and the constants supply sdk-tests as the plugin tag
            // value.
            var service = new SentryEventService(constants, Logger, constants.SentryDsn);

            service.TrackEvent(eventName, "terminal-1", "Central");

            var tracked = SentryEvent(eventName);
            Assert.Equal(eventName, (string)tracked["tags"]["event"]);
            Assert.Equal("sdk-tests", (string)tracked["tags"]["plugin"]);
            Assert.Equal("terminal-1", (string)tracked["tags"]["Terminal.Id"]);
            Assert.Equal("Central", (string)tracked["user"]["username"]);
        }
    }
}
