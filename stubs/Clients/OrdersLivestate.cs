// Stand-in for the maker's Clients.Orders.Livestate package: the SDK only registers the client; no network call.
using Clients.Orders.Livestate.Interfaces;
using Clients.Orders.Livestate.Models;

namespace Clients.Orders.Livestate.Models
{
    public class OrdersLivestateClientOptions
    {
        public string Server { get; set; }
    }
}

namespace Clients.Orders.Livestate.Interfaces
{
    public interface IOrdersLivestateClient
    {
    }
}

namespace Clients.Orders.Livestate.Client
{
    public class OrdersLivestateClient : IOrdersLivestateClient
    {
        public OrdersLivestateClient(OrdersLivestateClientOptions options)
        {
            Options = options;
        }

        public OrdersLivestateClientOptions Options { get; }
    }
}
