using System;
using System.Collections.Generic;

namespace TerminalService.Sdk.Interfaces
{
    /// <summary>
    /// Конфигурация плагин сервиса для подключения к облаку
    /// </summary>
    public interface ITerminalServiceConfiguration
    {
        /// <summary>
        /// When true, hardware information and the MAC address are sent as attributes on connect.
        /// </summary>
        bool UseDefaultAttributes { get; }

        string Server { get; }

        /// <summary>
        /// Guid.Empty prevents any RabbitMQ connection.
        /// </summary>
        Guid DeviceGuid { get; }

        string ComponentKey { get; }

        /// <summary>
        /// Values are sent as strings; a null value is sent as null.
        /// </summary>
        Dictionary<string, object> Attributes { get; }
    }
}
