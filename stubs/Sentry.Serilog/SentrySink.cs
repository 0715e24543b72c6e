// Stand-in for the Sentry.Serilog package (not served): events at or over MinimumEventLevel go to Sentry
// through the served Sentry client with the default tags; lower events from MinimumBreadcrumbLevel become breadcrumbs.
using System;
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Sentry.Serilog
{
    public class SentrySerilogOptions : SentryOptions
    {
        public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

        public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
    }

    public class SentrySink : ILogEventSink
    {
        private readonly SentrySerilogOptions _options;
        private readonly ISentryClient _client;
        private readonly Scope _scope;

        public SentrySink(SentrySerilogOptions options)
        {
            _options = options;
            // Without a DSN Emit drops every event; with one, the stub builds its own SentryClient
            // and Scope, whereas Sentry.Serilog initialises the global SentrySdk, so breadcrumbs
            // here are never seen by SentrySdk calls elsewhere.
            if (!string.IsNullOrWhiteSpace(options.Dsn))
            {
                _client = new SentryClient(options);
                _scope = new Scope(options);
            }
        }

        public void Emit(LogEvent logEvent)
        {
            if (_client == null)
            {
                return;
            }

            var message = logEvent.RenderMessage();
            if (logEvent.Level >= _options.MinimumEventLevel)
            {
                var @event = new SentryEvent(logEvent.Exception)
                {
                    Message = new SentryMessage { Message = logEvent.MessageTemplate.Text, Formatted = message },
                    Level = ToSentryLevel(logEvent.Level)
                };
                foreach (var tag in _options.DefaultTags)
                {
                    @event.SetTag(tag.Key, tag.Value);
                }

                _client.CaptureEvent(@event, _scope);
            }
            else if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
            {
                _scope.AddBreadcrumb(message, level: ToBreadcrumbLevel(logEvent.Level));
            }
        }

        private static SentryLevel ToSentryLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Fatal => SentryLevel.Fatal,
            LogEventLevel.Error => SentryLevel.Error,
            LogEventLevel.Warning => SentryLevel.Warning,
            LogEventLevel.Information => SentryLevel.Info,
            _ => SentryLevel.Debug
        };

        private static BreadcrumbLevel ToBreadcrumbLevel(LogEventLevel level) => level switch
        {
            LogEventLevel.Warning => BreadcrumbLevel.Warning,
            LogEventLevel.Information => BreadcrumbLevel.Info,
            _ => BreadcrumbLevel.Debug
        };
    }
}

namespace Serilog
{
    public static class SentrySinkExtensions
    {
        public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configure)
        {
            var options = new SentrySerilogOptions();
            configure(options);
            return loggerConfiguration.Sink(new SentrySink(options));
        }
    }
}
