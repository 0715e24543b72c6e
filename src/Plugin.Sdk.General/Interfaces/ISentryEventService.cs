namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Фиксация бизнес-событий в Sentry.
/// </summary>
public interface ISentryEventService
{
    /// <summary>
    /// Terminal id and restaurant name are optional and default to null.
    /// </summary>
    void TrackEvent(string eventName, string? terminalId = null, string? restaurantName = null);
}
