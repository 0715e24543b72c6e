/*
 * A Serilog sink that renders each event's message with the given format provider and passes the
 * text to one of six callbacks chosen by level, which lets the caller route log output into its
 * own logging API. It holds no state beyond the callbacks and the format provider set in the
 * constructor.
 */
using System;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.LogEventSinks;

public class CustomSink : ILogEventSink
{
    private readonly IFormatProvider _formatProvider;
    private readonly Action<string, Exception?> _onError;
    private readonly Action<string> _onWarning;
    private readonly Action<string> _onInformation;
    private readonly Action<string> _onVerbose;
    private readonly Action<string> _onDebug;
    private readonly Action<string> _onFatal;

    public CustomSink(
        IFormatProvider formatProvider,
        Action<string, Exception?> onError,
        Action<string> onWarning,
        Action<string> onInformation,
        Action<string> onVerbose,
        Action<string> onDebug,
        Action<string> onFatal
    )
    {
        _formatProvider = formatProvider;
        _onError = onError;
        _onWarning = onWarning;
        _onInformation = onInformation;
        _onVerbose = onVerbose;
        _onDebug = onDebug;
        _onFatal = onFatal;
    }

    public void Emit(LogEvent logEvent)
    {
        var renderedMessage = logEvent.RenderMessage(_formatProvider);

        switch (logEvent.Level)
        {
            // Only Error passes the event's exception on; every other level, Fatal included, drops
            // it.
            case LogEventLevel.Error:
                _onError.Invoke(renderedMessage, logEvent.Exception);
                break;

            case LogEventLevel.Information:
                _onInformation.Invoke(renderedMessage);
                break;
            
            // Verbose, Debug and Fatal messages get a bracketed level prefix, while Information,
            // Warning and Error text is passed unchanged.
            case LogEventLevel.Verbose:
                _onVerbose.Invoke($"[VERBOSE] {renderedMessage}");
                break;

            case LogEventLevel.Debug:
                _onDebug.Invoke($"[DEBUG] {renderedMessage}");
                break;

            case LogEventLevel.Fatal:
                _onFatal.Invoke($"[FATAL] {renderedMessage}");
                break;

            // Warning has no case of its own and lands here, so _onWarning also receives any level
            // not listed above.
            default:
                _onWarning.Invoke(renderedMessage);
                break;
        }
    }
}
