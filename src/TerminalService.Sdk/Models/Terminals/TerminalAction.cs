/*
 * JSON model of an action addressed to a terminal, with a free-form payload and creation time;
 * both ids default to Guid.Empty.
 */
using System;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalAction
{
    [JsonProperty("id")]
    public Guid Id { get; set; } = Guid.Empty;

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("payload")]
    public dynamic? Payload { get; set; }

    [JsonProperty("terminal_id")]
    public Guid TerminalId { get; set; } = Guid.Empty;

    [JsonProperty("created_at")]
    public DateTimeOffset CreatedAt { get; set; }
}
