using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Clients
{
    /// <summary>
    /// Клиент определения местоположения терминала. Регистрируется SDK; члены не вызываются.
    /// </summary>
    public class LocationClient : ILocationClient
    {
    }
}
