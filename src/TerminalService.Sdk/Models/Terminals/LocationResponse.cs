/*
 * JSON model of a location lookup result, mapping camel-case field names such as countryCode onto
 * properties; text fields are nullable.
 */
using Newtonsoft.Json;

namespace TerminalService.Sdk.Models.Terminals;

public class LocationResponse
{
    [JsonProperty("status")]
    public string? Status { get; set; }

    [JsonProperty("country")]
    public string? Country { get; set; }

    [JsonProperty("countryCode")]
    public string? CountryCode { get; set; }

    [JsonProperty("region")]
    public string? Region { get; set; }

    [JsonProperty("regionName")]
    public string? RegionName { get; set; }

    [JsonProperty("city")]
    public string? City { get; set; }

    [JsonProperty("zip")]
    public string? Zip { get; set; }

    /// <summary>
    /// Latitude and longitude are plain doubles, so a missing value reads as 0 rather than null.
    /// </summary>
    [JsonProperty("lat")]
    public double Lat { get; set; }

    [JsonProperty("lon")]
    public double Lon { get; set; }

    [JsonProperty("timezone")]
    public string? Timezone { get; set; }

    [JsonProperty("isp")]
    public string? Isp { get; set; }

    [JsonProperty("org")]
    public string? Org { get; set; }

    /// <summary>
    /// The JSON field as maps to As, since lowercase as is a C# keyword.
    /// </summary>
    [JsonProperty("as")]
    public string? As { get; set; }

    [JsonProperty("query")]
    public string? Query { get; set; }
}
