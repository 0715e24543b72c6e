// Stand-in for iikoFront's kitchen orders (Resto.Front.Api.Data.Kitchen, API V8): the members the App reads,
// with the classes the host's part fills.
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Kitchen
{
    public enum KitchenOrderItemProcessingStatus
    {
        Idle = 0,
        Processing1 = 1,
        Processing2 = 2,
        Processing3 = 3,
        Processing4 = 4,
        Processed = 5,
        Served = 6
    }

    public interface IKitchenOrderItem
    {
        bool Deleted { get; }

        KitchenOrderItemProcessingStatus ProcessingStatus { get; }
    }

    public interface IKitchenOrder
    {
        IReadOnlyList<IKitchenOrderItem> Items { get; }
    }

    public sealed class KitchenOrderItem : IKitchenOrderItem
    {
        public bool Deleted { get; set; }

        public KitchenOrderItemProcessingStatus ProcessingStatus { get; set; }
    }

    public sealed class KitchenOrder : IKitchenOrder
    {
        public IReadOnlyList<IKitchenOrderItem> Items { get; set; }
    }
}
