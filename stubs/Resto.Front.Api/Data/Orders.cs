// Stand-in for iikoFront's orders (Resto.Front.Api.Data.Orders, API V8), with the class the host's part fills and changes.
using System;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        NEW,
        CLOSED,
        DELETED
    }

    public interface IOrder : IEntity
    {
        int Number { get; }

        OrderStatus Status { get; }
    }

    public sealed class Order : IOrder
    {
        public Order(int number)
        {
            Number = number;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public int Number { get; }

        public OrderStatus Status { get; set; } = OrderStatus.NEW;

        /// <summary>
        /// Заказ сейчас редактируется (на этом или другом терминале): изменения хост не принимает.
        /// </summary>
        public bool IsInUse { get; set; }
    }
}
