/*
 * Wraps a Serilog ILogger so that every message template it forwards starts with the instance id
 * in brackets, letting log lines from separate instances of one component be told apart. Each
 * level method, Verbose through Fatal and the Write overloads that take a level, prepends that
 * prefix and passes its remaining arguments unchanged to the wrapped logger. The wrapped logger
 * then builds, filters and dispatches the event. The ForContext overloads wrap the enriched inner
 * logger in a new ContextLogger, so the prefix survives chaining. Write(LogEvent) receives an
 * event that is already built, so it pushes SourceContext and InstanceId onto LogContext around
 * the inner call instead.
 */
using System;
using System.Collections.Generic;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.Services
{
    public class ContextLogger : ILogger
    {
        /// <summary>
        /// Inner logger that receives every call; level filtering, template parsing and sinks are
        /// all its concern.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Type written as SourceContext by Write(LogEvent) only; ForContext&lt;T&gt; and
        /// ForContext(Type) replace it, while the other ForContext overloads carry it over.
        /// </summary>
        private readonly Type _type;
        /// <summary>
        /// Text of the bracketed prefix and of the InstanceId property; it is copied into every
        /// logger that ForContext returns.
        /// </summary>
        private readonly string _instanceId;

        /// <summary>
        /// Arguments are stored as given: a null logger fails on the first forwarded call, and a
        /// null type fails only when Write(LogEvent) reads FullName.
        /// </summary>
        public ContextLogger(ILogger logger, Type type, string instanceId)
        {
            _logger = logger;
            _type = type;
            _instanceId = instanceId;
        }
        
        /// <summary>
        /// Example: instance id "kiosk-2" turns "Saved {Count} items" into "[kiosk-2] Saved {Count}
        /// items"; a null id yields "[] ".
        /// </summary>
        private string GetPrefix() => $"[{_instanceId}] ";
        
        public bool BindMessageTemplate(string messageTemplate, object[] propertyValues,
            out MessageTemplate parsedTemplate, out IEnumerable<LogEventProperty> boundProperties)
        {
            // Binding is done against the prefixed template, so the parsed template handed back
            // already carries the prefix, matching what the level methods log.
            return _logger.BindMessageTemplate(GetPrefix() + messageTemplate, propertyValues, out parsedTemplate, out boundProperties);
        }

        public bool BindProperty(string propertyName, object value, bool destructureObjects, out LogEventProperty property)
        {
            // A lone property has no template, so it is bound by the inner logger with no prefix
            // at all.
            return _logger.BindProperty(propertyName, value, destructureObjects, out property);
        }

        /// <summary>
        /// No IsEnabled check is made here; the inner logger's minimum level decides whether
        /// anything is written, after the prefixed string has been built.
        /// </summary>
        public void Debug(string messageTemplate) => _logger.Debug(GetPrefix() + messageTemplate);

        /// <summary>
        /// Type arguments flow through, so the inner logger's generic overload is picked instead of
        /// its params object[] one.
        /// </summary>
        public void Debug<T>(string messageTemplate, 
            T propertyValue) => _logger.Debug(GetPrefix() + messageTemplate, propertyValue);

        public void Debug<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Debug(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Debug<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Debug(GetPrefix() + messageTemplate, 
            propertyValue0,
            propertyValue1,
            propertyValue2);

        /// <summary>
        /// The array is forwarded as a whole, so the values still match the caller's placeholders
        /// in order.
        /// </summary>
        public void Debug(string messageTemplate, 
            params object[] propertyValues) => _logger.Debug(GetPrefix() + messageTemplate, propertyValues);

        /// <summary>
        /// The exception is forwarded as its own argument and stays attached to the event apart
        /// from the message; only the template text gains the prefix.
        /// </summary>
        public void Debug(Exception exception, 
            string messageTemplate) => _logger.Debug(exception, GetPrefix() + messageTemplate);

        /// <summary>
        /// Combines the exception overload with a single typed value; the value is bound against
        /// the prefixed template as usual.
        /// </summary>
        public void Debug<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Debug(exception,
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Debug<T0, T1>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Debug(exception,
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Debug<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Debug(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1,
            propertyValue2);

        public void Debug(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Debug(exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// The prefix becomes part of the template text itself, so the same Error call made by two
        /// instances yields two different templates, not one template with differing properties.
        /// </summary>
        public void Error(string messageTemplate) => _logger.Error(GetPrefix() + messageTemplate);

        public void Error<T>(string messageTemplate, 
            T propertyValue) => _logger.Error(GetPrefix() + messageTemplate, propertyValue);

        /// <summary>
        /// Two typed values are passed in the same order, so the first named hole in the template
        /// still receives propertyValue0.
        /// </summary>
        public void Error<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Error(GetPrefix() + messageTemplate,
            propertyValue0,
            propertyValue1);

        public void Error<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Error(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Error(string messageTemplate, 
            params object[] propertyValues) => _logger.Error(GetPrefix() + messageTemplate, 
            propertyValues);

        public void Error(Exception exception, 
            string messageTemplate) => _logger.Error(exception, 
            GetPrefix() + messageTemplate);

        public void Error<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Error(exception,
            GetPrefix() + messageTemplate,
            propertyValue);

        public void Error<T0, T1>(Exception exception, 
            string messageTemplate, T0 propertyValue0, 
            T1 propertyValue1) => _logger.Error(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Error<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Error(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Error(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Error(exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// Fatal is forwarded like every other level; the wrapper neither flushes nor disposes the
        /// inner logger.
        /// </summary>
        public void Fatal(string messageTemplate) => _logger.Fatal(GetPrefix() + messageTemplate);

        public void Fatal<T>(string messageTemplate, 
            T propertyValue) => _logger.Fatal(GetPrefix() + messageTemplate, 
            propertyValue);

        public void Fatal<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Fatal(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Fatal<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Fatal(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        /// <summary>
        /// Fatal with an array of values; an empty array leaves the prefixed template with no bound
        /// properties.
        /// </summary>
        public void Fatal(string messageTemplate, 
            params object[] propertyValues) => _logger.Fatal(GetPrefix() + messageTemplate, 
            propertyValues);

        public void Fatal(Exception exception, 
            string messageTemplate) => _logger.Fatal(exception, GetPrefix() + messageTemplate);

        public void Fatal<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Fatal(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Fatal<T0, T1>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Fatal(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Fatal<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Fatal(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Fatal(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Fatal(exception, 
            GetPrefix() + messageTemplate,
            propertyValues);

        /// <summary>
        /// Both the inner logger's source context and _type switch to T, so Write(LogEvent) reports
        /// the same type; the instance id is kept.
        /// </summary>
        public ILogger ForContext<T>() => new ContextLogger(_logger.ForContext<T>(), typeof(T), _instanceId);

        /// <summary>
        /// Only the inner logger is enriched; _type and the instance id are carried over, so the
        /// prefix keeps appearing.
        /// </summary>
        public ILogger ForContext(ILogEventEnricher enricher) => new ContextLogger(_logger.ForContext(enricher), _type, _instanceId);

        /// <summary>
        /// Sequence version of the enricher overload; the whole sequence is handed to the inner
        /// logger in one call.
        /// </summary>
        public ILogger ForContext(IEnumerable<ILogEventEnricher> enrichers) => new ContextLogger(_logger.ForContext(enrichers), _type, _instanceId);

        /// <summary>
        /// The property is attached to every event of the returned logger; with destructureObjects
        /// left false, the value is not broken into its fields.
        /// </summary>
        public ILogger ForContext(string propertyName, 
            object value, 
            bool destructureObjects = false) => new ContextLogger(_logger.ForContext(propertyName, value, destructureObjects), _type, _instanceId);

        /// <summary>
        /// Unlike the enricher and property overloads, this one also replaces _type with source.
        /// </summary>
        public ILogger ForContext(Type source) => new ContextLogger(_logger.ForContext(source), source, _instanceId);

        /// <summary>
        /// Information, like every level method, carries the instance id only in the template text;
        /// no InstanceId property is added here, so property-based filters do not see it.
        /// </summary>
        public void Information(string messageTemplate) => _logger.Information(GetPrefix() + messageTemplate);

        public void Information<T>(string messageTemplate, 
            T propertyValue) => _logger.Information(GetPrefix() + messageTemplate, 
            propertyValue);

        public void Information<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Information(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Information<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Information(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Information(string messageTemplate, 
            params object[] propertyValues) => _logger.Information(GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// The exception stays out of the template and is kept on the event separately from the
        /// prefixed message.
        /// </summary>
        public void Information(Exception exception, 
            string messageTemplate) => _logger.Information(exception, 
            GetPrefix() + messageTemplate);

        public void Information<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Information(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Information<T0, T1>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Information(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Information<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Information(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Information(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Information(exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// Passed straight through, so callers can skip costly argument preparation when the inner
        /// logger would drop the level.
        /// </summary>
        public bool IsEnabled(LogEventLevel level) => _logger.IsEnabled(level);

        /// <summary>
        /// Serilog's default minimum level is Information, so Verbose calls commonly write nothing
        /// unless the inner logger is configured lower.
        /// </summary>
        public void Verbose(string messageTemplate) => _logger.Verbose(GetPrefix() + messageTemplate);

        public void Verbose<T>(string messageTemplate, 
            T propertyValue) => _logger.Verbose(GetPrefix() + messageTemplate, 
            propertyValue);

        public void Verbose<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Verbose(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Verbose<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Verbose(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Verbose(string messageTemplate, 
            params object[] propertyValues) => _logger.Verbose(GetPrefix() + messageTemplate, 
            propertyValues);

        public void Verbose(Exception exception, 
            string messageTemplate) => _logger.Verbose(exception, 
            GetPrefix() + messageTemplate);

        /// <summary>
        /// Verbose with an exception is filtered like any Verbose call, so the exception is dropped
        /// along with the event when that level is disabled.
        /// </summary>
        public void Verbose<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Verbose(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Verbose<T0, T1>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Verbose(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Verbose<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Verbose(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Verbose(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Verbose(exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// Warning has the same shape as the other levels: the prefix comes first, then the
        /// caller's values in their original order.
        /// </summary>
        public void Warning(string messageTemplate) => _logger.Warning(GetPrefix() + messageTemplate);

        public void Warning<T>(string messageTemplate, T propertyValue) => _logger.Warning(GetPrefix() + messageTemplate,
            propertyValue);

        public void Warning<T0, T1>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Warning(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Warning<T0, T1, T2>(string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Warning(GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Warning(string messageTemplate, 
            params object[] propertyValues) => _logger.Warning(GetPrefix() + messageTemplate, 
            propertyValues);

        public void Warning(Exception exception, 
            string messageTemplate) => _logger.Warning(exception, 
            GetPrefix() + messageTemplate);

        public void Warning<T>(Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Warning(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Warning<T0, T1>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Warning(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Warning<T0, T1, T2>(Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Warning(exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Warning(Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Warning(exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// An already built event cannot have its template prefixed, so this overload adds context
        /// instead: SourceContext from _type and InstanceId, for the length of the inner Write.
        /// </summary>
        public void Write(LogEvent logEvent)
        {
            // The pushed properties reach the event only if the inner pipeline enriches from
            // LogContext; the nested using blocks pop them in reverse order even if Write throws.
            using (LogContext.PushProperty("SourceContext", _type.FullName))
            {
                using (LogContext.PushProperty("InstanceId", _instanceId))
                {
                    _logger.Write(logEvent);
                }
            }
        } 
        
        /// <summary>
        /// The level-taking Write overloads mirror the named-level methods and never route through
        /// Write(LogEvent), so they push no LogContext properties.
        /// </summary>
        public void Write(LogEventLevel level, string messageTemplate) => _logger.Write(level, GetPrefix() + messageTemplate);

        public void Write<T>(LogEventLevel level, 
            string messageTemplate, 
            T propertyValue) => _logger.Write(level, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Write<T0, T1>(LogEventLevel level, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Write(level, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1);

        public void Write<T0, T1, T2>(LogEventLevel level, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Write(level, 
            GetPrefix() + messageTemplate,
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        /// <summary>
        /// The level is a runtime value here, checked by the inner logger against its minimum like
        /// the named methods; the array goes through unchanged.
        /// </summary>
        public void Write(LogEventLevel level, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Write(level, 
            GetPrefix() + messageTemplate, 
            propertyValues);

        /// <summary>
        /// Level and exception are forwarded in the inner logger's own parameter order; only the
        /// template is changed.
        /// </summary>
        public void Write(LogEventLevel level, 
            Exception exception, 
            string messageTemplate) => _logger.Write(level, 
            exception, 
            GetPrefix() + messageTemplate);

        public void Write<T>(LogEventLevel level, 
            Exception exception, 
            string messageTemplate, 
            T propertyValue) => _logger.Write(level, 
            exception, 
            GetPrefix() + messageTemplate, 
            propertyValue);

        public void Write<T0, T1>(LogEventLevel level, 
            Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1) => _logger.Write(level, 
            exception, 
            GetPrefix() + messageTemplate,
            propertyValue0,
            propertyValue1);

        /// <summary>
        /// This is the largest generic overload; beyond three values, callers fall back to the
        /// params versions, which behave the same.
        /// </summary>
        public void Write<T0, T1, T2>(LogEventLevel level, 
            Exception exception, 
            string messageTemplate, 
            T0 propertyValue0, 
            T1 propertyValue1, 
            T2 propertyValue2) => _logger.Write(level, 
            exception, 
            GetPrefix() + messageTemplate, 
            propertyValue0, 
            propertyValue1, 
            propertyValue2);

        public void Write(LogEventLevel level, 
            Exception exception, 
            string messageTemplate, 
            params object[] propertyValues) => _logger.Write(level, 
            exception, 
            GetPrefix() + messageTemplate, 
            propertyValues);
    }
}
