/*
 * Maps a component configuration to JSON under snake_case names: an optional terminal id, a key,
 * an untyped data object and an optional update time.
 */
using System;
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals
{
    public class ComponentConfig
    {
        [JsonProperty("terminal_id")]
        public Guid? TerminalId { get; set; }
        
        [JsonProperty("key")]
        public string Key { get; set; }
        
        [JsonProperty("data")]
        public object Data { get; set; }
        
        [JsonProperty("updated_at")]
        public DateTimeOffset? UpdatedAt { get; set; }
    }
}
