// Stand-in for the maker's TerminalMonitoring.Sdk package (not published): the configuration of the local
// monitoring agent, the processing services the SDK registers, and the diagnostic item the diagnostics dialog lists.
using System;
using TerminalMonitoring.Sdk.Interfaces;

namespace TerminalMonitoring.Sdk.Interfaces
{
    /// <summary>Обработка запросов к агенту мониторинга. Регистрируется SDK; члены не вызываются.</summary>
    public interface IRequestItemProcessingService
    {
    }

    /// <summary>Обработка диагностических записей. Регистрируется SDK; члены не вызываются.</summary>
    public interface IDiagnosticItemProcessingService
    {
    }
}

namespace TerminalMonitoring.Sdk.Services
{
    public class RequestItemProcessingService : IRequestItemProcessingService
    {
    }

    public class DiagnosticItemProcessingService : IDiagnosticItemProcessingService
    {
    }
}

namespace TerminalMonitoring.Sdk.Models
{
    /// <summary>Настройки локального агента мониторинга</summary>
    public class LocalAgentConfiguration
    {
        public string Server { get; set; }

        public TimeSpan DefaultSendDelay { get; set; }

        public TimeSpan[] FailureSendDelays { get; set; }
    }

    /// <summary>Диагностическая запись: что проверено и что получено (строка списка в диалоге диагностики)</summary>
    public class DiagnosticItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
