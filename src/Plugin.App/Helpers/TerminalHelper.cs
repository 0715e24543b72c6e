/*
 * Reports whether this terminal is its group's main terminal by comparing the host terminal's id
 * with the group's main terminal id, and caches the answer under a fixed key for ten minutes.
 */
using LazyCache;
using Plugin.Sdk.Extensions;
using Resto.Front.Api;

namespace Plugin.App.Helpers;

public static class TerminalHelper
{
    public static bool IsMainTerminal(IOperationService operationService, IAppCache appCache)
    {
        var cacheKey = "IsMainTerminal";

        return appCache.GetOrAdd(cacheKey, entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = 10.Minutes();

            var hostTerminalId = operationService.GetHostTerminal().Id;
            var mainTerminalId = operationService.GetHostTerminalsGroup().MainTerminal.Id;

            return hostTerminalId == mainTerminalId;
        });
    }
}
