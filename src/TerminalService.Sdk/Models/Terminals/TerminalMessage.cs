/*
 * Message envelope adding a typed data payload to the method name.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class TerminalMessage<TData> : TerminalMqMessage where TData : class
{
    [JsonProperty("data")]
    public TData? Data { get; set; }
}
