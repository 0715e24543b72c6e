using Newtonsoft.Json;

namespace Plugin.App.Models.Config;

/// <summary>
/// JSON атрибута ресторана `electronic_queue` из оргструктуры.
/// </summary>
public class ElectronicQueueRestaurantAttribute
{
    /// <summary>
    /// Maps the JSON key "shared". It is null when the attribute has no shared section.
    /// </summary>
    [JsonProperty("shared")]
    public ElectronicQueueSettings? Shared { get; set; }
}
