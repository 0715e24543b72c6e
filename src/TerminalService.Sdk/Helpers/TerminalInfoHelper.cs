/*
 * Stores the terminal number from a connection result in an application cache and reads it back,
 * with 0 meaning unknown.
 */
using System;
using LazyCache;
using Serilog;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Helpers;

public static class TerminalInfoHelper
{
    private const string TerminalNumberKey = "terminal-info-number";

    internal static void SetTerminalInfo(IAppCache cache, ConnectDTO connectDTO, ILogger logger)
    {
        // Only positive numbers are cached, with an expiry of TimeSpan.MaxValue so the entry does
        // not time out; zero or negative values are logged as errors instead.
        if (connectDTO.Number > 0)
            cache.Add(TerminalNumberKey, connectDTO.Number, TimeSpan.MaxValue);
        else
            logger.Error("[{HelperName}] Не удалось сохранить значение номера терминала",
                $"{nameof(TerminalInfoHelper)}");
    }

    /// <summary>
    ///     Метод для получения номера терминала из кэша. При отсутствии значения в кэше вернет по умолчанию 0
    /// </summary>
    /// <returns>Значение номера текущего терминала</returns>
    public static int GetTerminalNumber(IAppCache cache, ILogger logger)
    {
        // Returns 0 when nothing was stored, which includes every case where SetTerminalInfo
        // rejected a non-positive number.
        if (cache.TryGetValue(TerminalNumberKey, out int terminalNumber))
            return terminalNumber;

        logger.Debug("[{HelperName}] Номер терминала отсутствовал в кэше, был возвращен 0",
            $"{nameof(TerminalInfoHelper)}");
        return 0;
    }
}
