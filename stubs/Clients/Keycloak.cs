// Stand-in for the maker's Clients.Keycloak package: a sign-in service, not rebuilt; the SDK only registers it.
using Clients.Keycloak.Models;

namespace Clients.Keycloak.Models
{
    public class KeycloakClientOptions
    {
        public string Server { get; set; }
        public string Realm { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}

namespace Clients.Keycloak
{
    public interface IKeycloakAuthClient
    {
    }

    public class KeycloakAuthClient : IKeycloakAuthClient
    {
        public KeycloakAuthClient(KeycloakClientOptions options)
        {
            Options = options;
        }

        public KeycloakClientOptions Options { get; }
    }
}
