/*
 * JSON model of one key/value attribute stored for a terminal, with its terminal id and last
 * update time.
 */
using System;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalAttribute
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }

    [JsonProperty("terminal_id")]
    public Guid TerminalId { get; set; } = Guid.Empty;

    [JsonProperty("updated_at")]
    public DateTimeOffset UpdatedAt { get; set; }
}
