// Stand-in for iikoFront's PluginContext, the host's log and the host's IFrontPlugin (Resto.Front.Api, API V8).
// The host's part (examples/FrontHost, or a test) sets PluginContext before it creates the plug-in.
using System;

namespace Resto.Front.Api
{
    /// <summary>
    /// Сервисы хоста, доступные плагину.
    /// </summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }

        public static INotificationService Notifications { get; set; }

        public static ILog Log { get; set; }

        /// <summary>
        /// Папка конфигураций плагина.
        /// </summary>
        public static string ConfigsDirectoryPath { get; set; }

        /// <summary>
        /// Версия iikoFront.
        /// </summary>
        public static string FrontVersion { get; set; }
    }

    /// <summary>
    /// Журнал iikoFront.
    /// </summary>
    public interface ILog
    {
        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Error(string message, Exception exception);
    }

    /// <summary>
    /// Класс плагина, который создаёт iikoFront (конструктор без параметров) и освобождает при остановке.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}
