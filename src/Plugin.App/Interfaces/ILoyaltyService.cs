using System;
using Plugin.App.Models.GuestScreen;

namespace Plugin.App.Interfaces;

/// <summary>
/// Данные лояльности для гостевого экрана.
/// </summary>
public interface ILoyaltyService
{
    /// <summary>
    /// Данные лояльности, переданные плагином лояльности через UpdateContext.
    /// </summary>
    IObservable<LoyaltyData> LoyaltyChanged { get; }

    /// <summary>
    /// Метка гостя для электронной очереди или null.
    /// </summary>
    string? ResolveLoyaltyTag(Guid clientId);

    /// <summary>
    /// Данные лояльности для заказа.
    /// </summary>
    LoyaltyData GetLoyaltyContext(Guid orderId);
}
