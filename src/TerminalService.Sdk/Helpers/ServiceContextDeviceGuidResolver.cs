/*
 * Polls the device service for the terminal GUID, blocking the calling thread between attempts,
 * and returns Guid.Empty if none appears.
 */
using System;
using System.Threading;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Helpers;

public static class ServiceContextDeviceGuidResolver
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Sixty attempts one second apart wait at most about 59 seconds, since no sleep follows the
    /// last attempt.
    /// </summary>
    private const int MaxAttempts = 60;

    public static Guid ResolveOrEmpty(IDeviceService deviceService, ILogger logger)
    {
        for (var attempt = 1; attempt <= MaxAttempts; attempt++)
        {
            var guid = deviceService.TryReadDeviceGuidFromContext();
            if (guid != Guid.Empty)
            {
                // Success on the first attempt is not logged; a later success records how many
                // tries it took.
                if (attempt > 1)
                    logger.Information(
                        "Device GUID из context получен с попытки {Attempt}/{MaxAttempts}: {DeviceGuid}",
                        attempt,
                        MaxAttempts,
                        guid);

                return guid;
            }

            if (attempt >= MaxAttempts)
                break;

            logger.Warning(
                "Ожидание context: GUID недоступен, повтор {Attempt}/{MaxAttempts} через {DelaySec} с",
                attempt,
                MaxAttempts,
                (int)RetryDelay.TotalSeconds);
            Thread.Sleep(RetryDelay);
        }

        logger.Error(
            "Device GUID из context не получен за {MaxAttempts} попыток — служба не стартует без id терминала",
            MaxAttempts);

        // Guid.Empty signals that every attempt failed.
        return Guid.Empty;
    }
}
