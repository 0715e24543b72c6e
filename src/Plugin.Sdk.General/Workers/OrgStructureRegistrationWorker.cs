/*
 * Worker that, from construction, refreshes the shared org structure context right away and then
 * every 30 minutes. Each refresh makes sure the plugin user is resolved, loads the record for the
 * terminal's group, walks ParentId up three levels and turns the records into nodes, keeping only
 * the configured attribute keys. It then replaces the snapshot in the context service. Refreshes
 * run one at a time, and a failure is logged and leaves the previous snapshot in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Clients.OrgStructure.Interfaces;
using Clients.OrgStructure.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Serilog;

namespace Plugin.Sdk.Workers;

/// <summary>
/// Заполняет контекст оргструктуры веткой группы терминалов текущего терминала:
/// Организация → Бренд → Юнит → Группа терминалов.
/// </summary>
[Precreation]
public sealed class OrgStructureRegistrationWorker : IWorker
{
    private static readonly TimeSpan RefreshPeriod = TimeSpan.FromMinutes(30);

    private readonly IOrgStructureClient _client;
    private readonly OrgStructureContextService _contextService;
    private readonly OrgStructureContextAttributeKeys _attributeKeys;
    private readonly GeneralTerminalInfo _terminalInfo;
    private readonly IPluginUserResolver _pluginUserResolver;
    private readonly ILogger _logger;
    private readonly IDisposable _subscription;

    public OrgStructureRegistrationWorker(
        IOrgStructureClient client,
        OrgStructureContextService contextService,
        OrgStructureContextAttributeKeys attributeKeys,
        GeneralTerminalInfo terminalInfo,
        IPluginUserResolver pluginUserResolver,
        ILogger logger)
    {
        _client = client;
        _contextService = contextService;
        _attributeKeys = attributeKeys;
        _terminalInfo = terminalInfo;
        _pluginUserResolver = pluginUserResolver;
        _logger = logger;

        // Concat subscribes to each FromAsync only after the previous refresh completes, so
        // refreshes never overlap; ticks that arrive during a slow refresh wait their turn.
        _subscription = Observable.Timer(TimeSpan.Zero, RefreshPeriod)
            .Select(_ => Observable.FromAsync(RefreshAsync))
            .Concat()
            .Subscribe();
    }

    private async Task RefreshAsync()
    {
        try
        {
            // Called on every refresh, before any org structure request.
            _pluginUserResolver.EnsureResolved();

            var terminalGroup = await _client.GetRecordAsync(_terminalInfo.TerminalsGroupId);
            if (terminalGroup is null)
            {
                _logger.Warning("[{ServiceName}] Группа терминалов {TerminalsGroupId} не найдена в оргструктуре",
                    nameof(OrgStructureRegistrationWorker), _terminalInfo.TerminalsGroupId);
                // A missing group sets the empty snapshot instead of keeping the earlier one.
                _contextService.Replace(OrgStructureSnapshot.Empty);
                return;
            }

            // Each step returns null when the record or its ParentId is null, so a short chain
            // leaves the higher levels null; for example, a unit without a parent gives a null
            // Brand and Organization.
            var unit = await GetParentAsync(terminalGroup);
            var brand = await GetParentAsync(unit);
            var organization = await GetParentAsync(brand);

            _contextService.Replace(new OrgStructureSnapshot
            {
                IsAvailable = true,
                TerminalGroup = ToNode(terminalGroup),
                Unit = ToNode(unit),
                Brand = ToNode(brand),
                Organization = ToNode(organization)
            });
            _logger.Information("[{ServiceName}] Контекст оргструктуры обновлён: группа {TerminalGroup}, юнит {Unit}",
                nameof(OrgStructureRegistrationWorker), terminalGroup.Name, unit?.Name);
        }
        catch (Exception e)
        {
            // Catching here keeps the observable chain from receiving an error, so later ticks
            // still run.
            _logger.Error(e, "[{ServiceName}] Не удалось получить оргструктуру: {ErrorMessage}", nameof(OrgStructureRegistrationWorker), e.Message);
        }
    }

    private async Task<OrgStructureRecord?> GetParentAsync(OrgStructureRecord? record)
    {
        return record?.ParentId is { } parentId ? await _client.GetRecordAsync(parentId) : null;
    }

    /// <summary>
    /// A null attributes dictionary counts as empty. Only keys listed in
    /// OrgStructureContextAttributeKeys are kept: with keys {electronic_queue}, a record holding
    /// electronic_queue and color keeps only electronic_queue.
    /// </summary>
    private OrgStructureNode? ToNode(OrgStructureRecord? record)
    {
        if (record is null)
        {
            return null;
        }

        return new OrgStructureNode
        {
            Id = record.Id,
            Name = record.Name,
            IsActive = record.IsActive,
            Attributes = (record.Attributes ?? new Dictionary<string, string>())
                .Where(attribute => _attributeKeys.Keys.Contains(attribute.Key))
                .ToDictionary(attribute => attribute.Key, attribute => attribute.Value)
        };
    }

    /// <summary>
    /// Stops future ticks; Dispose returns without waiting for a refresh already running.
    /// </summary>
    public void Dispose()
    {
        _subscription.Dispose();
    }
}
