using System;
using System.Collections.Generic;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Models
{
    /// <summary>
    /// Конфигурация плагин сервиса для подключения к облаку
    /// </summary>
    public class TerminalServiceConfiguration : ITerminalServiceConfiguration
    {
        /// <summary>
        /// Использовать стандартные атрибуты
        /// </summary>
        public bool UseDefaultAttributes { get; set; }

        /// <summary>
        /// Сервер облака (Адрес сервера) 
        /// </summary>
        /// <example>http://203.0.113.10:5341</example>
        public string Server { get; set; } = "http://203.0.113.10:5341";
        
        /// <summary>
        /// Guid устройства
        /// </summary>
        public Guid DeviceGuid { get; set; } = Guid.Empty ;
        
        /// <summary>
        /// Ключ плагин сервиса (По сути название вашей программы)
        /// </summary>
        public string ComponentKey { get; set; } = string.Empty;
        
        /// <summary>
        /// Атрибуты клиента
        /// </summary>
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();
    }
}
