/*
 * Request body that wraps a terminal filter under the JSON "filters" property.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals
{
    public class FilteredBody
    {
        [JsonProperty("filters")]
        public TerminalFilter Filters { get; set; }
    }
}
