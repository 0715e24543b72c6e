/*
 * Worker that, once built, checks the cloud connection at once and then every minute, and opens
 * the MQ connection through the terminal service when it is closed. A semaphore keeps a connect
 * attempt and the disconnect in Dispose from running at the same time.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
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
    private readonly SemaphoreSlim _connecting = new SemaphoreSlim(1, 1);
    private readonly IDisposable _subscription;

    public TerminalConnectionWorker(ITerminalService terminalService, ILogger logger)
    {
        _terminalService = terminalService;
        _logger = logger;

        // This FromAsync overload passes a token that is cancelled when the subscription is
        // disposed; the connect call and the error logging both check it.
        _subscription = Observable.Timer(TimeSpan.Zero, CheckPeriod)
            .Select(_ => Observable.FromAsync(ConnectAsync))
            .Concat()
            .Subscribe();
    }

    private async Task ConnectAsync(CancellationToken cancellationToken)
    {
        await _connecting.WaitAsync();
        try
        {
            // A tick does nothing while cancelled or already connected.
            if (!cancellationToken.IsCancellationRequested && !_terminalService.IsMqConnectionOpen)
            {
                await _terminalService.ConnectWithMqAsync(cancellationToken);
            }
        }
        catch (Exception e)
        {
            // Failures after cancellation happen during shutdown and are not logged; other
            // failures are logged, and the next tick tries again.
            if (!cancellationToken.IsCancellationRequested)
            {
                _logger.Warning(e, "[{ServiceName}] Не удалось подключиться к облаку: {ErrorMessage}", nameof(TerminalConnectionWorker), e.Message);
            }
        }
        finally
        {
            _connecting.Release();
        }
    }

    /// <summary>
    /// Отменяет подключение, дожидается, пока оно завершится, и отключает терминал от облака.
    /// </summary>
    public void Dispose()
    {
        _subscription.Dispose();
        // Blocks until a running connect, now cancelled, releases the semaphore, so Disconnect
        // never overlaps ConnectWithMqAsync.
        _connecting.Wait();
        try
        {
            _terminalService.Disconnect();
        }
        finally
        {
            _connecting.Release();
        }
    }
}
