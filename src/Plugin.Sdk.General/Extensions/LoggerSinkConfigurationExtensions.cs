using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using Plugin.Sdk.LogEventSinks;
using System;
using Serilog.Core;

namespace Plugin.Sdk.Extensions
{
    /// <summary>
    /// Extension methods to the <see cref="LoggerSinkConfiguration"/> class, used
    /// for configuring a custom sink.
    /// </summary>
    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// Writes log events to the provided callbacks.
        /// </summary>
        /// <param name="loggerConfiguration">The logger configuration.</param>
        /// <param name="onError">Событие на ошибку</param>
        /// <param name="onWarning">Событие на предупреждение</param>
        /// <param name="onInformation">Событие для информации</param>
        /// <param name="onVerbose">Событие для вторичной информации</param>
        /// <param name="onDebug">Событие для отладки</param>
        /// <param name="onFatal">Самая главная информация</param>
        /// <param name="formatProvider">Supplies culture-specific formatting information, or null.</param>
        /// <returns></returns>
        public static LoggerConfiguration CustomSink(
            this LoggerSinkConfiguration loggerConfiguration,            
            Action<string,
            Exception> onError,
            Action<string> onWarning,
            Action<string> onInformation,
            Action<string> onVerbose,
            Action<string> onDebug,
            Action<string> onFatal,
            IFormatProvider formatProvider = null)
        {
            // The sink's minimum is Verbose, so every level reaching this sink is passed to its
            // callback. Only onError receives the exception.
            return loggerConfiguration.Sink(new CustomSink(formatProvider,
                onError,
                onWarning,
                onInformation,
                onVerbose,
                onDebug,
                onFatal), LogEventLevel.Verbose);
        }
    }
}
