/*
 * Holds a single settable GUID that identifies the device this context describes.
 */
using System;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Models
{
    /// <summary>
    /// Контекст устройства
    /// </summary>
    public class DeviceContext
    {
        public Guid DeviceId { get; set; }
    }
}
