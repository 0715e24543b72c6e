/*
 * JSON models of an error reply: type, title, status and trace id, plus lists of messages and
 * stack lines; TerminalIdsResponse adds the returned terminal ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalErrorResponse
{
    [JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
    public TerminalErrors? Errors { get; set; }

    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public string? Type { get; set; }

    [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
    public string? Title { get; set; }

    /// <summary>
    /// Status is an int, so null handling never drops it and a missing status reads as 0.
    /// </summary>
    [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
    public int Status { get; set; }

    [JsonProperty("trace_id", NullValueHandling = NullValueHandling.Ignore)]
    public string? TraceId { get; set; }
}

public class TerminalErrors
{
    [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Message { get; set; } = new();

    [JsonProperty("stackTrace", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> StackTrace { get; set; } = new();
}

public class TerminalIdsResponse : TerminalErrorResponse
{
    /// <summary>
    /// A public field rather than a property; Newtonsoft.Json still serializes it, and it starts as
    /// an empty array.
    /// </summary>
    [JsonProperty("terminal_ids")]
    public Guid[] TerminalIds = [];
}
