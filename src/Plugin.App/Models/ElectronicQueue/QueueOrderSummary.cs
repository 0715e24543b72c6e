using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Models.ElectronicQueue;

/// <summary>
/// Заказ в электронной очереди.
/// </summary>
public class QueueOrderSummary
{
    /// <summary>
    /// Has no initializer, so it stays null until assigned.
    /// </summary>
    public IKitchenOrder KitchenOrder { get; set; }
}
