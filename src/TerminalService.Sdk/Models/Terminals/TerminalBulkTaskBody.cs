/*
 * Request body adding a list of task bodies with dynamic payloads to what FilteredBody carries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalBulkTaskBody : FilteredBody
{
    [JsonProperty("tasks")]
    public List<TerminalTaskBody<dynamic>> Tasks { get; set; } = new();
}
