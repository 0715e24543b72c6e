/*
 * Webhook delivery settings; retry count starts at 0, the url empty and headers as an empty
 * dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class WebhookSettings
{
    [JsonProperty("retry_count")]
    public int RetryCount { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("headers")]
    public Dictionary<string, string> Headers { get; set; } = new();
}
