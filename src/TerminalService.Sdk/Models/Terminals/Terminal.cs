/*
 * JSON model of a terminal record with its number, deactivation state and related configs,
 * actions, attributes and tasks.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class Terminal
{
    [JsonProperty("id")]
    public Guid Id { get; set; } = Guid.Empty;

    [JsonProperty("number")]
    public int Number { get; set; }

    [JsonProperty("is_deactivated")]
    public bool IsDeactivated { get; set; }

    [JsonProperty("deactivated_at")]
    public DateTimeOffset? DeactivatedAt { get; set; }

    /// <summary>
    /// Configs and tasks are dynamic, so Newtonsoft.Json fills them with JSON token objects rather
    /// than typed models.
    /// </summary>
    [JsonProperty("configs")]
    public List<dynamic> Configs { get; set; } = new();

    [JsonProperty("actions")]
    public List<TerminalAction> Actions { get; set; } = new();

    [JsonProperty("attributes")]
    public List<TerminalAttribute> Attributes { get; set; } = new();

    [JsonProperty("tasks")]
    public List<dynamic> Tasks { get; set; } = new();
}
