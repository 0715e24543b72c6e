using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Serilog;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Workers;

/// <summary>
/// Держит терминал подключённым к облаку (HTTP и RabbitMQ) с момента старта плагина.
/// </summary>
[Precreation]
public sealed class TerminalConnectionWorker : IWorker
{
    private static readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(1);

    private readonly ITerminalService _terminalService;
    private readonly ILogger _logger;
    private readonly IDisposable _subscription;

    public TerminalConnectionWorker(ITerminalService terminalService, ILogger logger)
    {
        _terminalService = terminalService;
        _logger = logger;

        _subscription = Observable.Timer(TimeSpan.Zero, CheckPeriod)
            .Select(_ => Observable.FromAsync(ConnectAsync))
            .Concat()
            .Subscribe();
    }

    private async Task ConnectAsync()
    {
        if (_terminalService.IsMqConnectionOpen)
        {
            return;
        }

        try
        {
            await _terminalService.ConnectWithMqAsync();
        }
        catch (Exception e)
        {
            _logger.Warning(e, "[{ServiceName}] Не удалось подключиться к облаку: {ErrorMessage}", nameof(TerminalConnectionWorker), e.Message);
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
        _terminalService.Disconnect();
    }
}
