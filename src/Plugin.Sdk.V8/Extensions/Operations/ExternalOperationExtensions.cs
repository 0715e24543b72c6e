/*
 * Lets plugins publish and call typed operations on each other through the iikoFront operation
 * service, with input and output crossing as bytes via ToBytes and FromBytes. Before registering,
 * it looks for an operation with the same service and operation name; if one exists, it either
 * throws or logs a warning and returns an empty disposable. A call first asks
 * IsOperationRegistered whether the operation belongs to the expected license module, then sends
 * the input and decodes the reply, returning default when the operation is missing or fails.
 * FindOperation is the lookup both paths share.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.Sdk.Extensions.Operations
{
    /// <summary>
    /// Внешние операции между плагинами iikoFront: данные передаются как JSON в байтах (<see cref="ByteConverter"/>).
    /// </summary>
    public static class ExternalOperationExtensions
    {
        /// <summary>
        /// Регистрирует операцию для других плагинов. Обработчик получает данные вызова, имя плагина, модуль лицензии и терминал вызывающего.
        /// </summary>
        /// <param name="throwIfRegisteredInOtherPlugin">Если операция уже зарегистрирована: true — исключение, false — пропустить регистрацию.</param>
        public static IDisposable RegisterExternalOperation<TIn, TOut>(this IOperationService operationService,
            string serviceName,
            string operationName,
            Func<(TIn, string, int, Guid), TOut> handler,
            ILogger logger,
            bool throwIfRegisteredInOtherPlugin)
        {
            // The match is by service and operation name only, whichever plugin or license module
            // registered it.
            var registered = FindOperation(operationService, serviceName, operationName);
            if (registered != null)
            {
                if (throwIfRegisteredInOtherPlugin)
                {
                    throw new InvalidOperationException(
                        $"Операция {serviceName}.{operationName} уже зарегистрирована плагином {registered.PluginName} (модуль лицензии {registered.LicenseModuleId})");
                }

                logger.Warning("[{ServiceName}] Операция {OperationName} уже зарегистрирована плагином {PluginName}, регистрация пропущена",
                    serviceName, operationName, registered.PluginName);
                return Disposable.Empty;
            }

            // The adapter decodes the caller's bytes into TIn and passes it to the handler with
            // the caller's plugin name, license module and terminal id, then encodes TOut back to
            // bytes.
            var registration = operationService.RegisterExternalOperation(serviceName, operationName, (input, callerPluginName, callerLicenseModuleId, callerTerminalId) =>
            {
                try
                {
                    // Decoding and encoding sit inside the try, so a conversion failure is logged
                    // the same way as a handler failure.
                    return handler((input.FromBytes<TIn>(), callerPluginName, callerLicenseModuleId, callerTerminalId)).ToBytes();
                }
                catch (Exception e)
                {
                    logger.Error(e, "[{ServiceName}] Операция {OperationName} завершилась ошибкой: {ErrorMessage}", serviceName, operationName, e.Message);
                    // Rethrown after logging so the calling plugin still sees the failure.
                    throw;
                }
            });

            logger.Information("[{ServiceName}] Операция {OperationName} зарегистрирована", serviceName, operationName);
            return registration;
        }

        /// <summary>
        /// Вызывает операцию плагина с модулем лицензии <paramref name="moduleId"/>; default — операции нет или она завершилась ошибкой.
        /// </summary>
        public static TOut CallExternalOperation<TIn, TOut>(this IOperationService operationService,
            int moduleId,
            string serviceName,
            string operationName,
            TIn input,
            ILogger logger,
            bool throwIfRegisteredInOtherPlugin)
        {
            // When throwIfRegisteredInOtherPlugin is true, another module's operation throws here;
            // when false, it is logged as not registered and default is returned.
            if (!operationService.IsOperationRegistered(moduleId, serviceName, operationName, throwIfRegisteredInOtherPlugin))
            {
                logger.Information("[{ServiceName}] Операция {OperationName} модуля лицензии {ModuleId} не зарегистрирована",
                    serviceName, operationName, moduleId);
                // For value types default is 0 or false, which callers cannot tell apart from a
                // real reply.
                return default;
            }

            try
            {
                // The call is addressed by names only; the module check above is what ties it to
                // moduleId.
                return operationService.CallExternalOperation(serviceName, operationName, input.ToBytes()).FromBytes<TOut>();
            }
            catch (ExternalOperationFailedException e)
            {
                // Only ExternalOperationFailedException becomes default; other exceptions, such as
                // a failed conversion, reach the caller.
                logger.Error(e, "[{ServiceName}] Не удалось выполнить операцию {OperationName}: {ErrorMessage}", serviceName, operationName, e.Message);
                return default;
            }
        }

        /// <summary>
        /// Зарегистрирована ли операция плагином с модулем лицензии <paramref name="moduleId"/>.
        /// </summary>
        /// <param name="throwIfRegisteredInOtherPlugin">Если операция зарегистрирована плагином другого модуля лицензии: true — исключение, false — false.</param>
        public static bool IsOperationRegistered(this IOperationService operationService,
            int moduleId,
            string serviceName,
            string operationName,
            bool throwIfRegisteredInOtherPlugin)
        {
            var registered = FindOperation(operationService, serviceName, operationName);
            if (registered == null)
            {
                return false;
            }

            // Example: for an operation registered by module 42, moduleId 42 gives true, while
            // moduleId 7 falls through to the throw or to false.
            if (registered.LicenseModuleId == moduleId)
            {
                return true;
            }

            if (throwIfRegisteredInOtherPlugin)
            {
                throw new InvalidOperationException(
                    $"Операция {serviceName}.{operationName} зарегистрирована плагином {registered.PluginName} другого модуля лицензии ({registered.LicenseModuleId}, ожидался {moduleId})");
            }

            return false;
        }

        private static IExternalOperation FindOperation(IOperationService operationService, string serviceName, string operationName)
        {
            // Returns the first match in the service's order, or null; the == comparison is
            // ordinal and case-sensitive.
            return operationService.GetExternalOperations()
                .FirstOrDefault(item => item.ServiceName == serviceName && item.OperationName == operationName);
        }
    }
}
