using System.Collections.Generic;

namespace Plugin.App.Models.Config;

/// <summary>
/// Конфигурация гостевого экрана.
/// </summary>
public class GuestScreenConfig
{
    /// <summary>
    /// Each section starts as an empty object, so a newly created config has no null sections.
    /// </summary>
    public ElectronicQueueSettings ElectronicQueue { get; set; } = new();

    public UiConstants UiConstants { get; set; } = new();

    public LoyaltySettings LoyaltySettings { get; set; } = new();
}

/// <summary>
/// Настройки электронной очереди (и общая часть атрибута ресторана `electronic_queue`).
/// </summary>
public class ElectronicQueueSettings
{
    public LoyaltyTagsSettings? Loyalty { get; set; }
}

/// <summary>
/// Метки лояльности: ключ — тег гостя.
/// </summary>
public class LoyaltyTagsSettings
{
    /// <summary>
    /// Null when no tags are set. Keys are guest tags and values hold the active flag and sort
    /// order.
    /// </summary>
    public Dictionary<string, LoyaltyTagSettingsItem>? Tags { get; set; }
}

public class LoyaltyTagSettingsItem
{
    public bool Active { get; set; }

    /// <summary>
    /// Порядок: из нескольких тегов гостя берётся тег с меньшим значением.
    /// </summary>
    public int SortOrder { get; set; }
}

public class LoyaltySettings
{
    public bool LoyaltyEnabled { get; set; }
}

/// <summary>
/// Тексты гостевого экрана.
/// </summary>
public class UiConstants
{
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<string> Promotions { get; set; } = new();

    public string? AnonymousGreetingText { get; set; }

    public string? AnonymousQrData { get; set; }

    public string? AnonymousLoyaltyText { get; set; }

    public string? ClientGreetingMessage { get; set; }
}
