/*
 * Sends named business events to Sentry through its own SentryClient instead of a global hub. The
 * constructor builds options from the constants service and installs a before-send hook that
 * strips runtime, platform and request data from every event. TrackEvent then builds an Info-level
 * event with a few tags, captures it and logs the outcome.
 */
using System;
using Plugin.Sdk.Helpers;
using Plugin.Sdk.Interfaces;
using Serilog;
using Sentry;

namespace Plugin.Sdk.Services;

public sealed class SentryEventService : ISentryEventService
{
    private readonly string _sentryDsn;
    private readonly IGeneralConstantsService _constantsService;
    private readonly ISentryClient _sentryClient;
    private readonly ILogger _logger;

    public SentryEventService(
        IGeneralConstantsService constantsService,
        ILogger logger,
        string? sentryDsn = null
        )
    {
        // When no DSN is given, a built-in default is used.
        _sentryDsn = sentryDsn ?? "https://<SENTRY_PUBLIC_KEY>@sentry.example/0";
        _constantsService = constantsService;
        _logger = logger;

        // Tracing is off and no breadcrumbs are kept. The environment is the release type
        // collapsed by PrettifyEnvironment, so "Development" becomes "dev" and "Release" becomes
        // "prod".
        var options = new SentryOptions
        {
            Dsn = _sentryDsn,

            // Выключаем performance-трейсинг
            TracesSampleRate = 0.0,

            BackgroundWorker = null,
            MaxQueueItems = 1000,

            SendDefaultPii = true,
            StackTraceMode = StackTraceMode.Enhanced,
            MaxBreadcrumbs = 0,                           // не сохранять breadcrumbs

            // Всё, что нужно для нашего случая
            Environment = LoggerHelpers.PrettifyEnvironment(_constantsService.ReleaseType),
            Release = _constantsService.ReleaseVersion,
        };

        // Сразу после формирования события — чистим всё лишнее
        options.SetBeforeSend(@event =>
        {
            // 1) Контексты (runtime, os, и т. п.)
            @event.Contexts.Clear();

            // 2) Все «платформенные» поля
            @event.Modules.Clear();
            @event.Platform = null;
            @event.Logger = null;
            @event.ServerName = null;
            // This forces each outgoing event's environment to the collapsed value held in the
            // options.
            @event.Environment = options.Environment;

            // 3) HTTP-запрос (если вдруг ставится автоматически)
            @event.Request = null;

            return @event;
        });

        // The client is created once and reused for every TrackEvent call.
        _sentryClient = new SentryClient(options);
    }

    public void TrackEvent(string eventName, string? terminalId = null, string? restaurantName = null)
    {
        try
        {
            // A null eventName becomes an empty message but is still passed as the "event" tag.
            var @event = new SentryEvent
            {
                // Это попадёт в Message, в Issues будет просто строкой
                Message = eventName ?? "",
                Level = SentryLevel.Info
            };

            // Минимальные теги, чтобы можно было фильтровать и группировать
            @event.SetTag("event", eventName);
            @event.SetTag("plugin", _constantsService.ComponentKey);

            // Оставляем только бизнес-теги, которые вам нужны
            if (!string.IsNullOrWhiteSpace(terminalId))
            {
                // Blank or whitespace-only values are skipped, so such events carry no terminal
                // tag or user.
                @event.SetTag("Terminal.Id", terminalId);
            }

            if (!string.IsNullOrWhiteSpace(restaurantName))
            {
                // The restaurant name is sent as the event user's Username rather than as a tag.
                @event.User = new SentryUser { Username = restaurantName };
            }

            var id = _sentryClient.CaptureEvent(@event);

            _logger.Verbose("В сентри был зафиксирован евент {EventName}, eventId: {EventId}",
                eventName, id);
        }
        catch (Exception e)
        {
            // Any failure while building or capturing the event is caught and logged here, so
            // TrackEvent does not throw to its caller.
            _logger.Error(e, "Не удалось зафиксировать евент {EventName} в сентри",
                eventName);
        }
    }
}
