/*
 * A configuration service that keeps a JSON file locally through its base class and mirrors it to
 * a terminal service. Local saves push the config out in the background, remote updates are
 * written to the file only, and a "get_local_config" task is answered with the current config.
 * Both subscriptions are made in the constructor, so each instance starts listening as soon as it
 * is created.
 */
using System;
using System.Threading.Tasks;
using Plugin.Sdk.Extensions;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Models;
using Serilog;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;
using TerminalService.Sdk.Enums;

namespace Plugin.Sdk.Services;

public abstract class RemoteConfigurationService<TConfig> : ConfigurationService<TConfig> where TConfig : class
{
    private readonly ITerminalService _terminalService;

    protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo generalTerminal,
        IAppCache appCache, ILogger logger) :
        base(generalTerminal, appCache, logger)
    {
        _terminalService = terminalService;

        _terminalService.SubscribeUpdateConfiguration<TConfig>(LocalSave);
        _terminalService.SubscribeTaskCreated<object>("get_local_config", async task => { await OnGetLocalConfigAsync(task); });
    }

    protected override string ConfigFileName => "general_plugin_config.json";

    /// <summary>
    /// If base.Save throws, the error is logged and the upload never starts; upload failures happen
    /// on a pool thread and are only logged, so callers are not told about them.
    /// </summary>
    public override void Save(TConfig config)
    {
        ThrowIfDisposed();

        try
        {
            base.Save(config);

            // Асинхронный запуск задачи обновления
            Task.Run(async () =>
            {
                try
                {
                    await _terminalService.UpdateConfigAsync(config);
                }
                catch (Exception e)
                {
                    Logger?.Error(e, e.Message);
                }
            });
        }
        catch (Exception ex)
        {
            Logger?.Error(ex, ex.Message);
        }
    }

    protected override string GetConfigAsString(TConfig config)
    {
        return config.ToJson(Formatting.Indented);
    }

    protected override TConfig GetConfigAsObject(string config)
    {
        return config.GetObjectFromJson<TConfig>();
    }

    private void LocalSave(TConfig config)
    {
        Logger?.Information("[Debug] Была получена удаленная конфигурация начато сохранение.");
        // It calls base.Save rather than the override, so a config that came from the remote side
        // is not uploaded straight back.
        base.Save(config);
    }

    private async Task OnGetLocalConfigAsync(TerminalTask<object> task)
    {
        var config = Get();

        await _terminalService.UpdateConfigAsync(config);
        await _terminalService.Client.TryUpdateTaskAsync(
            task.Id,
            TerminalTaskStatus.Success,
            config
        );
    }
}
