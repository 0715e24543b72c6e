/*
 * Request body carrying typed configuration data under a key.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class UpdateConfig<TData> where TData : class
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("data")]
    public TData Data { get; set; }
}
