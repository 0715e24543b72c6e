// Stand-in for the maker's TerminalMonitoring.Sdk package (not published): the monitoring agent client interface.
namespace TerminalMonitoring.Sdk.Interfaces
{
    /// <summary>
    /// Клиент локального агента мониторинга терминала. Регистрируется SDK; члены не вызываются.
    /// </summary>
    public interface IMonitoringAgentClient
    {
    }
}
