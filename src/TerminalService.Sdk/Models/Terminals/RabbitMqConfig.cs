/*
 * Connection settings for a RabbitMQ broker read from JSON; the text fields start empty rather
 * than null, and Port starts at 0 until set.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class RabbitMqConfig
{
    [JsonProperty("port")]
    public int Port { get; set; }

    [JsonProperty("user")]
    public string User { get; set; } = string.Empty;

    [JsonProperty("password")]
    public string Password { get; set; } = string.Empty;

    [JsonProperty("vhost")]
    public string Vhost { get; set; } = string.Empty;

    [JsonProperty("host")]
    public string Host { get; set; } = string.Empty;
}
