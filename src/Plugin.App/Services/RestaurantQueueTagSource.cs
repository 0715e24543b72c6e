using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.App.Models.Config;
using Plugin.Sdk.Models;

namespace Plugin.App.Services;

/// <summary>
/// Источник общей части электронной очереди: атрибут выбранного ресторана
/// `electronic_queue` (`shared.loyalty` — домен лояльности).
/// </summary>
public static class RestaurantQueueTagSource
{
    public const string AttributeKey = "electronic_queue";

    /// <summary>
    /// Пытается прочитать регистр скидок по лояльности из атрибута
    /// `electronic_queue` ресторана (поддерево `shared` — ключ атрибута
    /// общий, сами скидки под ним лежат в `shared.loyalty`).
    /// </summary>
    /// <param name="snapshot">Снимок структур org-structureService; null/недоступен — атрибута нет.</param>
    /// <param name="tags">Регистр скидок; null, когда атрибут отсутствует, невалиден или без `shared`.</param>
    /// <param name="invalidJson">Атрибут есть, но JSON не разобран — метка по нему не берётся, вызывающий пишет это в лог.</param>
    public static bool TryReadSharedTags(
        OrgStructureSnapshot? snapshot,
        out Dictionary<string, LoyaltyTagSettingsItem>? tags,
        out bool invalidJson)
    {
        // Outputs are reset first. Every false return leaves tags null, and invalidJson is true
        // only after a parse failure.
        tags = null;
        invalidJson = false;

        if (snapshot is null || !snapshot.IsAvailable || snapshot.Unit?.Attributes is null)
            return false;

        // A missing key or a blank value means the attribute is absent, not invalid, so no warning
        // is logged.
        if (!snapshot.Unit.Attributes.TryGetValue(AttributeKey, out var rawJson) ||
            string.IsNullOrWhiteSpace(rawJson))
            return false;

        ElectronicQueueRestaurantAttribute? attribute;
        try
        {
            // Only JsonException marks the attribute invalid. A literal "null" deserializes to
            // null and counts as absent.
            attribute = JsonConvert.DeserializeObject<ElectronicQueueRestaurantAttribute>(rawJson);
        }
        catch (JsonException)
        {
            invalidJson = true;
            return false;
        }

        // Without shared, the caller falls back to the local tags.
        if (attribute?.Shared is null)
            return false;

        // Shared without loyalty or tags still returns true with an empty dictionary. This blocks
        // the local fallback, and the result is no tag.
        tags = attribute.Shared.Loyalty?.Tags
               ?? new Dictionary<string, LoyaltyTagSettingsItem>();
        return true;
    }
}
