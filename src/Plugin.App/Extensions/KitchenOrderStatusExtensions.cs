/*
 * Decides from item processing statuses whether a kitchen order is still being cooked or is ready.
 * It compares the integer value of each non-deleted item's ProcessingStatus with the three
 * constants. The QueueOrderSummary overloads apply the same tests to its KitchenOrder, so both
 * kinds of order give the same answer.
 */
using System.Linq;
using Plugin.App.Models.ElectronicQueue;
using Plugin.Sdk.Extensions;
using Resto.Front.Api.Data.Kitchen;

namespace Plugin.App.Extensions;

/// <summary>
/// Правила «заказ готовится»/«заказ готов». Используются и для
/// <see cref="IKitchenOrder"/>, и для <see cref="QueueOrderSummary"/>.
/// </summary>
public static class KitchenOrderStatusExtensions
{
    private const int ProcessingStartedStatus = 1;
    private const int ProcessedStatus = 5;
    private const int ServedStatus = 6;

    /// <summary>
    /// In progress means at least one live item has reached 1 and at least one is still below 5.
    /// Items {0, 2} give true, {5, 6} give false, and an order with no live items gives false.
    /// </summary>
    public static bool IsInProgress(this IKitchenOrder order)
    {
        if (!order.Items.Where(i => !i.Deleted).Any(i => (int)i.ProcessingStatus >= ProcessingStartedStatus))
            return false;

        return order.Items.Where(i => !i.Deleted)
            .Any(i => (int)i.ProcessingStatus < ProcessedStatus);
    }

    /// <summary>
    /// Ready needs every live item at 5 or above and at least one still below 6. {5, 6} is ready
    /// and {6, 6} is not; an empty item list passes All but fails Any, so it is not ready.
    /// </summary>
    public static bool IsReady(this IKitchenOrder order)
    {
        if (!order.Items.Where(i => !i.Deleted).All(i => (int)i.ProcessingStatus >= ProcessedStatus))
            return false;

        return order.Items.Where(i => !i.Deleted)
            .Any(i => (int)i.ProcessingStatus < ServedStatus);
    }

    public static bool IsInProgress(this QueueOrderSummary order)
    {
        if (!order.KitchenOrder.Items.Where(i => !i.Deleted).Any(
            i => (int)i.ProcessingStatus >= ProcessingStartedStatus))
            return false;

        return order.KitchenOrder.Items.Where(i => !i.Deleted)
            .Any(i => (int)i.ProcessingStatus < ProcessedStatus);
    }

    public static bool IsReady(this QueueOrderSummary order)
    {
        if (!order.KitchenOrder.Items.Where(i => !i.Deleted)
                .All(i => (int)i.ProcessingStatus >= ProcessedStatus))
            return false;

        return order.KitchenOrder.Items.Where(i => !i.Deleted)
            .Any(i => (int)i.ProcessingStatus < ServedStatus);
    }
}
