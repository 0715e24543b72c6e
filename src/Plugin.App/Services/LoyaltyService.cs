/*
 * Builds loyalty data for the guest screen by calling external operations registered under the
 * GuestScreenLoyalty service name, and picks one loyalty tag for a client. The constructor
 * registers an UpdateContext operation whose handler adds UI constants to incoming data and pushes
 * it to LoyaltyChanged; Dispose removes that registration. ResolveLoyaltyTag fetches the client's
 * raw tags through GetClientTags, caching them per client for an hour, and picks the active
 * configured tag with the lowest SortOrder. Tag settings come from the restaurant's
 * electronic_queue attribute, or else from local configuration. When loyalty is disabled, both
 * context paths return data holding only promotions.
 */
using Plugin.App.Interfaces;
using Plugin.App.Models.Config;
using Plugin.App.Models.GuestScreen;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Extensions.Operations;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using LazyCache;
using Serilog;
using System.Linq;
using Newtonsoft.Json;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Plugin.Sdk.Models;

namespace Plugin.App.Services;

public sealed class LoyaltyService : ILoyaltyService, IDisposable
{
    private const string OperationServiceName = "GuestScreenLoyalty";
    private const string GetLoyaltyDataOperationName = "GetLoyaltyData";
    private const string UpdateContextOperationName = "UpdateContext";
    private const string GetClientTagsOperationName = "GetClientTags";
    /// <summary>
    /// Raw tags are cached under this prefix followed by the client id, for RawTagsCacheTtl.
    /// </summary>
    private const string RawTagsCacheKeyPrefix = "eq-raw-client-tags:";

    private static readonly TimeSpan RawTagsCacheTtl = 1.Hours();

    private readonly RemoteConfigurationService<GuestScreenConfig> _configurationService;
    private readonly IGeneralConstantsService _generalConstantsService;
    private readonly IOperationService _operationService;
    private readonly IAppCache _appCache;
    private readonly IOrgStructureContext _orgStructureContext;
    private readonly ILogger _logger;

    /// <summary>
    /// UpdateLoyaltyContext pushes into this subject; LoyaltyChanged exposes it through
    /// AsObservable, so subscribers cannot push values themselves.
    /// </summary>
    private readonly ISubject<LoyaltyData> _loyaltyChanged = new Subject<LoyaltyData>();
    public IObservable<LoyaltyData> LoyaltyChanged => _loyaltyChanged.AsObservable();

    /// <summary>
    /// Handle returned when UpdateContext is registered; Dispose releases it.
    /// </summary>
    private IDisposable? _updateContextDisposable;

    public LoyaltyService(
        RemoteConfigurationService<GuestScreenConfig> configurationService,
        IGeneralConstantsService generalConstantsService,
        IOperationService operationService,
        IAppCache appCache,
        IOrgStructureContext orgStructureContext,
        ILogger logger)
    {
        _configurationService = configurationService;
        _generalConstantsService = generalConstantsService;
        _operationService = operationService;
        _appCache = appCache;
        _orgStructureContext = orgStructureContext;
        _logger = logger;

        RegisterUpdateLoyaltyOperation();
    }

    private void RegisterUpdateLoyaltyOperation()
    {
        _updateContextDisposable = _operationService.RegisterExternalOperation<LoyaltyData, object>(
            OperationServiceName,
            UpdateContextOperationName,
            UpdateLoyaltyContext,
            _logger,
            true);
    }

    // -----------------------------------------------------------------
    //   Гостевая метка:
    //     - loyaltyTag  = ResolveLoyaltyTag из атрибута ресторана
    //                     electronic_queue (shared.loyalty.tags);
    //                     если атрибута нет — локальная
    //                     ElectronicQueue.Loyalty.Tags.
    // -----------------------------------------------------------------
    public string? ResolveLoyaltyTag(Guid clientId)
    {
        // Без привязанного клиента тегов нет — выходим сразу.
        if (clientId == default)
        {
            return null;
        }

        // Raw tags come from the cache or the external operation, then are matched against the
        // configured tags.
        var rawTags = GetOrFetchRawClientTags(clientId);
        return IntersectWithConfigTags(rawTags, clientId);
    }

    private string?[]? GetOrFetchRawClientTags(Guid clientId)
    {
        var cacheKey = $"{RawTagsCacheKeyPrefix}{clientId}";
        // A miss yields null, but an empty array stored earlier counts as a hit, so a client with
        // no tags is not asked for again until the entry expires.
        var cached = _appCache.Get<string?[]?>(cacheKey);
        if (cached is not null)
        {
            _logger.Debug(
                "EQ raw tags cache hit for client {ClientId}, count={Count}",
                clientId,
                cached.Length);
            return cached;
        }

        // When GetClientTags is not registered, the empty result is returned without caching, so
        // the next call checks the registration again.
        if (!_operationService.IsOperationRegistered(
                _generalConstantsService.PluginLicenseModuleId,
                OperationServiceName,
                GetClientTagsOperationName,
                throwIfRegisteredInOtherPlugin: true))
        {
            _logger.Information(
                "GetClientTags не зарегистрирован — сырые теги для клиента {ClientId} не запрошены и не закешированы",
                clientId);
            return Array.Empty<string?>();
        }

        // A null result becomes an empty array, so the stored entry is never null and later
        // lookups count as hits.
        var fresh = _operationService.CallExternalOperation<Guid, string?[]?>(
            _generalConstantsService.PluginLicenseModuleId,
            OperationServiceName,
            GetClientTagsOperationName,
            clientId,
            _logger,
            throwIfRegisteredInOtherPlugin: true)
            ?? Array.Empty<string?>();

        // The expiry is absolute: one hour after the fetch, however often the entry is read.
        _appCache.Add(cacheKey, fresh, DateTimeOffset.Now.Add(RawTagsCacheTtl));

        // Свежий фетч сырых тегов пишется на уровне Information: по нему
        // видно, вернул ли бэк что-нибудь (count=0) — разница между
        // «источник метки пуст» и «конфиг не срабатывает».
        _logger.Information(
            "EQ raw tags cached for client {ClientId}: count={Count}, tags={@Tags}, ttl={Ttl}",
            clientId,
            fresh.Length,
            fresh,
            RawTagsCacheTtl);

        return fresh;
    }

    // Если у выбранного ресторана есть атрибут `electronic_queue`
    // с секцией `shared`, он главнее локальной конфигурации: теги берутся
    // из `shared.loyalty`. Если `shared` есть, а тегов в нём нет — скидок нет.
    // Невалидный атрибут логируем и откатываемся на локальные теги
    // ElectronicQueue.Loyalty.Tags.
    private string? IntersectWithConfigTags(string?[]? rawTags, Guid clientId)
    {
        // Returns true only when the attribute parses and has a shared section; the tags
        // dictionary is then non-null but possibly empty.
        var isFromRestaurant = RestaurantQueueTagSource.TryReadSharedTags(
            _orgStructureContext?.Current,
            out var tagsFromRestaurant,
            out var invalidJson);

        if (invalidJson)
        {
            // Без этого лога корявый атрибут ресторана молча откатывался бы
            // на локальные теги.
            _logger.Warning(
                "EQ атрибут ресторана {AttributeKey} не разобран, метка берётся из локальной секции",
                RestaurantQueueTagSource.AttributeKey);
        }

        if (!isFromRestaurant)
        {
            // Атрибута нет (или он корявый) — метка берётся из локальной
            // секции ElectronicQueue.Loyalty.Tags.
            tagsFromRestaurant = _configurationService.Get()
                .ElectronicQueue.Loyalty?.Tags;
        }

        // The label only feeds the log messages below.
        var sourceLabel = isFromRestaurant ? "атрибута ресторана" : "локального конфига";

        // When the restaurant's shared section has no tags, the result is null and local
        // configuration is not consulted, because isFromRestaurant stays true.
        if (tagsFromRestaurant is null || tagsFromRestaurant.Count < 1)
        {
            _logger.Information(
                "EQ loyaltyTag=null для клиента {ClientId}: в {Source} ElectronicQueue.Loyalty.Tags пусто (rawTags={@RawTags})",
                clientId,
                sourceLabel,
                rawTags);
            return null;
        }

        // Entries whose settings are null or inactive are dropped; this array only decides whether
        // any active tag exists.
        var activeKeys = tagsFromRestaurant
            .Where(x => x.Value is { Active: true })
            .Select(x => x.Value)
            .ToArray();

        if (activeKeys.Length < 1)
        {
            _logger.Information(
                "EQ loyaltyTag=null для клиента {ClientId}: нет active Tags в {Source} (keys={@ConfigKeys}, rawTags={@RawTags})",
                clientId,
                sourceLabel,
                tagsFromRestaurant.Keys,
                rawTags);
            return null;
        }

        // null и пустой массив равнозначны: сырых тегов гостя нет — метка
        // не определяется.
        if (rawTags is null || rawTags.Length < 1)
        {
            _logger.Information(
                "EQ loyaltyTag=null для клиента {ClientId}: сырых тегов гостя нет ({Source} active keys={@ConfigKeys})",
                clientId,
                sourceLabel,
                tagsFromRestaurant.Where(x => x.Value.Active).Select(x => x.Key));
            return null;
        }

        // Example: active gold (SortOrder 2), active silver (SortOrder 1), inactive vip, raw tags
        // [gold, silver, vip]. Gold and silver match, ordering by SortOrder puts silver first, so
        // silver is returned. Matching uses exact, case-sensitive string equality.
        var intersected = tagsFromRestaurant
            .Where(x => x.Value.Active && rawTags.Contains(x.Key))
            .OrderBy(x => x.Value.SortOrder)
            .Select(x => x.Key)
            .FirstOrDefault();

        // A whitespace-only configured key is treated the same as no match.
        if (string.IsNullOrWhiteSpace(intersected))
        {
            _logger.Information(
                "EQ loyaltyTag=null для клиента {ClientId}: нет пересечения rawTags={@RawTags} с active keys из {Source}={@ConfigKeys}",
                clientId,
                rawTags,
                sourceLabel,
                tagsFromRestaurant.Where(x => x.Value.Active).Select(x => x.Key));
            return null;
        }

        _logger.Information(
            "EQ loyaltyTag={Tag} для клиента {ClientId} (rawTags={@RawTags})",
            intersected,
            clientId,
            rawTags);

        return intersected;
    }

    /// <summary>
    /// When loyalty is off, the result carries only the configured promotions and no external call
    /// is made. Otherwise the data for the order is fetched and the UI constants are written over
    /// it.
    /// </summary>
    public LoyaltyData GetLoyaltyContext(Guid orderId)
    {
        var configuration = _configurationService.Get();

        if (!CheckLoyaltyEnabled(out var noLoyaltyData, configuration))
            return noLoyaltyData;

        var loyaltyData = GetLoyaltyData(orderId);
        // Passing by ref lets SetLoyaltyConstants replace a null from the external call with a new
        // object, so a non-null value is returned.
        SetLoyaltyConstants(ref loyaltyData, configuration.UiConstants);

        return loyaltyData;
    }

    private object? UpdateLoyaltyContext((LoyaltyData loyaltyData, string pathSothena, int downloadNumber, Guid iikoContextClientId) tuple)
    {
        var configuration = _configurationService.Get();

        // When loyalty is off, the no-loyalty data goes back to the caller instead of OK, and
        // nothing is published.
        if (!CheckLoyaltyEnabled(out var noLoyaltyData, configuration))
            return noLoyaltyData;

        SetLoyaltyConstants(ref tuple.loyaltyData, configuration.UiConstants);
        // Subject.OnNext calls subscribers synchronously on the thread that invoked the operation,
        // before OK is returned.
        _loyaltyChanged.OnNext(tuple.loyaltyData);

        return "OK";
    }

    private bool CheckLoyaltyEnabled(out LoyaltyData noLoyaltyData, GuestScreenConfig configuration)
    {
        // A fresh object is assigned on both paths; when loyalty is enabled, callers ignore it.
        noLoyaltyData = new LoyaltyData();
        if (!configuration.LoyaltySettings.LoyaltyEnabled)
        {
            noLoyaltyData.Promotions = configuration.UiConstants.Promotions;
            return false;
        }

        return true;
    }

    private void SetLoyaltyConstants(ref LoyaltyData? loyaltyData, UiConstants uiConstants)
    {
        loyaltyData ??= new LoyaltyData();

        loyaltyData.AnonymousGreetingText = uiConstants.AnonymousGreetingText;
        loyaltyData.AnonymousQrData = uiConstants.AnonymousQrData;
        loyaltyData.AnonymousLoyaltyText = uiConstants.AnonymousLoyaltyText;
        loyaltyData.ClientGreetingMessage = uiConstants.ClientGreetingMessage;

        // Promotions come from UI constants here too, so the enabled and disabled paths show the
        // same promotions list.
        loyaltyData.Promotions = uiConstants.Promotions;
    }

    private LoyaltyData? GetLoyaltyData(Guid orderId)
    {
        // May return null; GetLoyaltyContext replaces that with a new object.
        return _operationService.CallExternalOperation<Guid, LoyaltyData>(
            _generalConstantsService.PluginLicenseModuleId,
            OperationServiceName,
            GetLoyaltyDataOperationName,
            orderId,
            _logger,
            throwIfRegisteredInOtherPlugin: true);
    }

    public void Dispose()
    {
        _updateContextDisposable?.Dispose();
    }
}
