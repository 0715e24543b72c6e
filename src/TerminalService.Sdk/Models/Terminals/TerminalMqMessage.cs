/*
 * Base message envelope holding only the method name, under the JSON key method.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalMqMessage
{
    [JsonProperty("method")]
    public string? Method { get; set; }
}
