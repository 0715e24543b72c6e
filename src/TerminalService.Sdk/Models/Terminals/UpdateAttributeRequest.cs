/*
 * Request body setting a single terminal attribute by key and value.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class UpdateAttributeRequest
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }
}
