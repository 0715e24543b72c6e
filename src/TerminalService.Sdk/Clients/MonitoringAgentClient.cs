using TerminalMonitoring.Sdk.Interfaces;

namespace TerminalService.Sdk.Clients
{
    /// <summary>
    /// Клиент локального агента мониторинга. Регистрируется SDK; члены не вызываются.
    /// </summary>
    public class MonitoringAgentClient : IMonitoringAgentClient
    {
    }
}
