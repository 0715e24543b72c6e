// Stand-in for the maker's Clients.Payload package: the SDK only registers the client; no network call.
using Clients.Payload.Interfaces;
using Clients.Payload.Models;

namespace Clients.Payload.Models
{
    public class PayloadClientOptions
    {
        public string Server { get; set; }
    }
}

namespace Clients.Payload.Interfaces
{
    public interface IPayloadClient
    {
    }
}

namespace Clients.Payload.Client
{
    public class PayloadClient : IPayloadClient
    {
        public PayloadClient(PayloadClientOptions options)
        {
            Options = options;
        }

        public PayloadClientOptions Options { get; }
    }
}
