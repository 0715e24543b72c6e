/*
 * Contract for reading facts about the device the SDK runs on: the collected device data, typed
 * parts of it, process access, a MAC address and the device Guid.
 */
using System;
using TerminalService.Sdk.Models.Devices;

namespace TerminalService.Sdk.Interfaces
{
    public interface IDeviceService
    {
        DeviceInformation GetAllDeviceInformation();

        TEntity GetDeviceInformation<TEntity>() where TEntity : BaseDeviceData;

        bool CheckAccessToProcess();

        /// <summary>
        /// Попытка получить MAC адрес физического сетевого интерфейса
        /// </summary>
        string TryGetMacAddress();

        Guid TryGetDeviceGuid();

        Guid TryReadDeviceGuidFromContext();
    }
}
