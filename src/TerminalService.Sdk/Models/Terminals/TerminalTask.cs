/*
 * JSON models for terminal tasks: a stored task with id, result, status and timing, a generic
 * variant with a typed payload, and a request body for creating one.
 */
using System;
using TerminalService.Sdk.Enums;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalTask<TPayload> : TerminalTask where TPayload : class
{
    [JsonProperty("payload")]
    public TPayload? Payload { get; set; }
}

public class TerminalTask
{
    [JsonProperty("id")]
    public Guid Id { get; set; } = Guid.Empty;

    [JsonProperty("result")]
    public object Result { get; set; }

    [JsonProperty("created_at")]
    public DateTimeOffset CreatedAt { get; set; }

    /// <summary>
    /// Expiration is in seconds; the one-hour default gives 3600.
    /// </summary>
    [JsonProperty("relative_expiration")]
    public int RelativeExpiration { get; set; } = (int)TimeSpan.FromHours(1).TotalSeconds;

    [JsonProperty("method")]
    public string Method { get; set; } = string.Empty;

    /// <summary>
    /// New instances report Success unless a status is set.
    /// </summary>
    [JsonProperty("status")]
    public TerminalTaskStatus Status { get; set; } = TerminalTaskStatus.Success;
}

public class TerminalTaskBody<TPayload> where TPayload : class
{
    [JsonProperty("payload")]
    public TPayload? Payload { get; set; }

    [JsonProperty("method")]
    public string Method { get; set; } = string.Empty;

    [JsonProperty("relative_expiration")]
    public int RelativeExpiration { get; set; } = (int)TimeSpan.FromHours(1).TotalSeconds;

    /// <summary>
    /// Defaults to an empty settings object, so it is serialized with retry count 0 and an empty
    /// url unless replaced or set to null.
    /// </summary>
    [JsonProperty("webhook_settings")]
    public WebhookSettings? WebhookSettings { get; set; } = new();
}
