namespace TerminalService.Sdk.Interfaces
{
    /// <summary>
    /// Клиент определения местоположения терминала. Регистрируется SDK; члены не вызываются.
    /// </summary>
    public interface ILocationClient
    {
    }
}
