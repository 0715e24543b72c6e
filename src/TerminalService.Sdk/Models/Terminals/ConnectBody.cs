/*
 * Request body that carries terminal attributes as a JSON "attributes" list of string key/value
 * pairs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TerminalService.Sdk.Models.Terminals
{
    public class ConnectBody
    {
        [JsonProperty("attributes")]
        public List<KeyValuePair<string, string>> Attributes { get; set; }
    }
}
