using System.Collections.Generic;

namespace Plugin.App.Models.GuestScreen;

/// <summary>
/// Данные лояльности для гостевого экрана (операции GetLoyaltyData / UpdateContext плагина лояльности).
/// </summary>
public class LoyaltyData
{
    /// <summary>
    /// Unlike UiConstants.Promotions, this list has no initializer and can be null.
    /// </summary>
    public List<string>? Promotions { get; set; }

    public string? AnonymousGreetingText { get; set; }

    public string? AnonymousQrData { get; set; }

    public string? AnonymousLoyaltyText { get; set; }

    public string? ClientGreetingMessage { get; set; }
}
