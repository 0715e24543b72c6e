/*
 * Reads hardware and operating system details from WMI into model objects, checks whether
 * Win32_Process instances can be listed, reports a MAC address, and keeps a persistent device GUID
 * in a context file under the machine-wide application data folder. GetAllDeviceInformation and
 * GetDeviceInformation look up a model type's WMI class in _deviceData and pass both to GetData.
 * GetData reads the first instance of that class and copies matching values onto the model by
 * reflection. TryGetDeviceGuid creates and saves a GUID only when the context file is absent,
 * while TryReadDeviceGuidFromContext only reads it. Both read through TryReadContextDeviceGuid,
 * and all file access goes through the injected IFileSystemService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using Serilog;
using TerminalService.Sdk.Extensions;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Devices;

namespace TerminalService.Sdk.Services
{
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// The context file holds a GUID as raw bytes, so exactly 16 bytes are requested and any
        /// other length is rejected.
        /// </summary>
        private const int DeviceGuidByteCount = 16;
        /// <summary>
        /// With 5 attempts and a 50 ms starting delay that doubles, the reader sleeps 50, 100, 200
        /// and 400 ms, 750 ms in total, before the fifth attempt's exception is let through.
        /// </summary>
        private const int ContextReadMaxAttempts = 5;
        private static readonly TimeSpan ContextReadRetryDelay = TimeSpan.FromMilliseconds(50);
        private readonly ILogger _logger;
        private readonly IFileSystemService _fileSystemService;

        /// <summary>
        /// Recomputed on every access; it resolves to VersionControl\data beneath the common
        /// application data folder, which is shared by all users of the machine.
        /// </summary>
        private string DataStoragePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "VersionControl",
            "data");

        private string ContextFile => Path.Combine(DataStoragePath, "context");
        /// <summary>
        /// Maps each supported model type to the WMI class it is filled from.
        /// GetAllDeviceInformation skips types that are not listed here, and GetDeviceInformation
        /// returns default for them.
        /// </summary>
        private readonly Dictionary<Type, Win32Class> _deviceData = new Dictionary<Type, Win32Class>
        {
            { typeof(Processor), Win32Class.Processor },
            { typeof(Bios), Win32Class.Bios },
            { typeof(ComputerSystem), Win32Class.ComputerSystem },
            { typeof(DiskDrive), Win32Class.DiskDrive },
            { typeof(OperatingSystemData), Win32Class.OperatingSystem },
            { typeof(SystemEnclosure), Win32Class.SystemEnclosure }
        };

        public DeviceService(ILogger logger, IFileSystemService fileSystemService)
        {
            _logger = logger;
            _fileSystemService = fileSystemService;
        }

        public DeviceInformation GetAllDeviceInformation()
        {
            var deviceInformation = new DeviceInformation();
            // Walks every public property of DeviceInformation and fills only those whose type is
            // a key in _deviceData. A failure for one class is logged and leaves that property
            // unset, and the remaining properties are still filled.
            deviceInformation.GetType().GetProperties().ToList().ForEach(property =>
            {
                try
                {
                    if (!_deviceData.TryGetValue(property.PropertyType, out var type))
                    {
                        // Inside the ForEach lambda, this return only skips the current property.
                        return;
                    }

                    var propInfo = GetData(property.PropertyType, type);
                    property.SetValue(deviceInformation, propInfo);
                }
                catch (Exception e)
                {
                    _logger?.Error(e, e.Message);
                }
            });
            return deviceInformation;
        }

        public TEntity GetDeviceInformation<TEntity>() where TEntity : BaseDeviceData
        {
            try
            {
                // An unmapped type and a failed WMI query both end in default, so callers cannot
                // tell the two cases apart.
                if (!_deviceData.TryGetValue(typeof(TEntity), out var type))
                {
                    return default;
                }

                var @object = GetData(typeof(TEntity), type);
                return (TEntity)@object;
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
                return default;
            }
        }

        public bool CheckAccessToProcess()
        {
            try
            {
                // Listing Win32_Process instances serves as the access probe. Any exception, such
                // as denied WMI access, is logged and gives false, and an empty result also gives
                // false.
                using (var mClass = new ManagementClass(Win32Class.Process.Value))
                using (var mUserCollection = mClass.GetInstances()
                               ?? throw new NullReferenceException($"Management object from class [{Win32Class.Process.Value}] not found"))
                {
                    return mUserCollection.Count > 0;
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Попытка получить MAC адрес физического сетевого интерфейса
        /// </summary>
        /// <returns>MAC адрес</returns>
        public string TryGetMacAddress()
        {
            // Takes the first interface, in the order the OS reports them, that is up and not
            // loopback. This method has no catch, so when no interface qualifies, the
            // NullReferenceException reaches the caller.
            var address = (NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => 
                 nic.OperationalStatus == OperationalStatus.Up 
                 && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback) 
                 ?? throw new NullReferenceException("Network Interface with status 'UP' not found"))
                ?.GetPhysicalAddress().GetAddressBytes();

            // Each byte becomes two upper-case hex digits, so six bytes give a string such as
            // 00:1A:2B:3C:4D:5E.
            var entities = address?.Select(entity => entity.ToString("X2")).ToArray();
            return string.Join(":", entities);
        }

        public Guid TryGetDeviceGuid()
        {
            try
            {
                // An existing context file is only read and never overwritten, so the GUID stays
                // stable across runs. If reading still fails after the retries, the catch below
                // logs the error and returns Guid.Empty.
                if (_fileSystemService.FileExists(ContextFile))
                {
                    return TryReadContextDeviceGuid();
                }

                // A new random GUID is returned only if it was saved. If WriteFile reports
                // failure, Guid.Empty is returned instead.
                var deviceGuid = Guid.NewGuid();
                // The folder has to exist before WriteFile runs, because FileMode.Create does not
                // create missing directories.
                DirectoryHelper.TryCreateDirectoryWithFullAccess(
                    DataStoragePath,
                    _logger);
                return _fileSystemService.WriteFile(ContextFile, deviceGuid.ToByteArray()) ? deviceGuid : Guid.Empty;
            }
            catch (Exception e)
            {
                _logger.Error(e, "[DeviceService]: {Message}", e.Message);
                return Guid.Empty;
            }
        }

        public Guid TryReadDeviceGuidFromContext()
        {
            try
            {
                // Unlike TryGetDeviceGuid, a missing file gives Guid.Empty, and nothing is created
                // or written.
                if (!_fileSystemService.FileExists(ContextFile))
                {
                    return Guid.Empty;
                }

                return TryReadContextDeviceGuid();
            }
            catch (IOException e)
            {
                // Файл может быть временно открыт другим агентом. Проверка чтения не должна
                // автоматически регистрировать устройство со случайным временным GUID.
                _logger.Warning("[DeviceService] context не прочитан: {Message}", e.Message);
                return Guid.Empty;
            }
            catch (Exception e)
            {
                _logger.Error("[DeviceService] Ошибка чтения context: {Message}", e.Message);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Builds the GUID from the 16 bytes in the same order that Guid.ToByteArray wrote them.
        /// Only IOException is retried, and only while attempts remain. On the fifth attempt the
        /// filter is false, so that IOException propagates. A short file raises
        /// InvalidDataException, which derives from SystemException rather than IOException, so it
        /// escapes at once without a retry.
        /// </summary>
        private Guid TryReadContextDeviceGuid()
        {
            var retryDelay = ContextReadRetryDelay;
            for (var attempt = 1; attempt <= ContextReadMaxAttempts; attempt++)
            {
                try
                {
                    var guidBytes = _fileSystemService.ReadByteArray(
                        ContextFile,
                        DeviceGuidByteCount);
                    if (guidBytes.Length != DeviceGuidByteCount)
                    {
                        throw new InvalidDataException(
                            $"Файл контекста устройства должен содержать {DeviceGuidByteCount} байт, получено {guidBytes.Length}.");
                    }

                    return new Guid(guidBytes);
                }
                catch (IOException e) when (attempt < ContextReadMaxAttempts)
                {
                    _logger.Warning(
                        "[DeviceService] context временно недоступен ({Reason}), повтор {Attempt}/{MaxAttempts} через {DelayMs} мс",
                        e.Message,
                        attempt,
                        ContextReadMaxAttempts,
                        (int)retryDelay.TotalMilliseconds);

                    System.Threading.Thread.Sleep(retryDelay);
                    // Doubles the wait before each following attempt.
                    retryDelay += retryDelay;
                }
            }

            throw new IOException(
                $"Не удалось прочитать context после {ContextReadMaxAttempts} попыток.");
        }

        /// <summary>
        /// Selects every property of every instance of the given WMI class.
        /// </summary>
        private ObjectQuery CreateObjectQuery(Win32Class className) =>
            new ObjectQuery($"SELECT * FROM {className.Value}");

        /// <summary>
        /// Creates the model with its parameterless constructor and fills it from the first
        /// instance the query returns. Each property is looked up under the key that
        /// GetAttrValueOrName gives for it.
        /// </summary>
        private object GetData(Type type, Win32Class device)
        {
            var childEntity = Activator.CreateInstance(type);
            using (var managementObject = new ManagementObjectSearcher(CreateObjectQuery(device)))
            using (var collection = managementObject.Get())
            {
                using (var collectionObject = collection.OfType<ManagementObject>().FirstOrDefault())
                {
                    if (collectionObject == null)
                    {
                        // A class with no instances counts as an error, so the callers log it and
                        // leave the model unset.
                        throw new NullReferenceException($"Management object from class [{device}] not found");
                    }
                    
                    childEntity.GetType().GetProperties().ToList().ForEach(property =>
                    {
                        var attributeValue = property.GetAttrValueOrName();
                        try
                        {
                            var value = collectionObject[attributeValue];
                            // A null WMI value leaves the property at its default. A missing key
                            // or a failed Convert.ChangeType is logged for that property alone,
                            // and the other properties are still filled.
                            if (value != null)
                            {
                                property.SetValue(childEntity, Convert.ChangeType(value, property.PropertyType));
                            }
                        }
                        catch (Exception e)
                        {
                            _logger?.Error(e, "Getting value to property with name {0}  threw an exception: {1}",
                                attributeValue, e.Message);
                        }
                    });
                    
                    return childEntity;
                }
            }
        }
    }
}
