/*
 * Terminal filter serialized as a JSON "attributes" map of string keys to string values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TerminalService.Sdk.Models.Terminals
{
    public class TerminalFilter
    {
        [JsonProperty("attributes")]
        public Dictionary<string, string> Attributes { get; set; }
    }
}
