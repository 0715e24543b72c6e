/*
 * Stores per-order data in three places. A fast copy goes to the app cache or to front CustomData,
 * keyed by key plus order id. The durable copy goes to the order's external data. When the order
 * is missing, being edited or throws, the write goes into an in-memory retry queue. A one-second
 * timer drains that queue under the same lock the public Set/Delete methods use. CustomData values
 * are wrapped in a JSON envelope that records creation time, last access and a lifetime. A second
 * timer, run every 120 minutes, deletes envelopes whose absolute or sliding lifetime has passed.
 * Dispose stops both timers and the clear-notification subscription.
 */
using System;
using System.Collections.Generic;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api;
using System.Threading;
using Newtonsoft.Json;
using Plugin.Sdk.Extensions;
using Resto.Front.Api.Exceptions;
using Plugin.Sdk.Models.CacheOptions;
using System.Linq;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Extensions;

namespace Plugin.Sdk.Services
{
    public sealed class ExternalDataService : IDisposable, IExternalDataService
    {
        #region Private Class
        /// <summary>
        /// One queued change to an order's external data. The first constructor builds a Delete
        /// with no Data, the second builds a Set. Both start Attempt at 1, which the retry timer
        /// raises once per tick. IsPublic stays settable so a retry can switch a closed order's
        /// write to private.
        /// </summary>
        private class RetryOrderData
        {
            public RetryOrderData(string key, Guid orderId, ICredentials credentials)
            {
                ActionType = ActionType.Delete;
                Key = key;
                OrderId = orderId;
                Credentials = credentials;
                Attempt = 1;
            }

            public RetryOrderData(string key, string data, Guid orderId, bool isPublic, bool switchPublicToPrivateWhenOrderClosed, ICredentials credentials)
            {
                ActionType = ActionType.Set;
                Key = key;
                Data = data;
                OrderId = orderId;
                IsPublic = isPublic;
                SwitchPublicToPrivateWhenOrderClosed = switchPublicToPrivateWhenOrderClosed;
                Credentials = credentials;
                Attempt = 1;
            }
            
            /// <summary>
            /// Действия
            /// </summary>
            public ActionType ActionType { get; set; }
            
            /// <summary>
            /// Количество попыток изменения
            /// </summary>
            public int Attempt { get; set; }
            
            #region DefaultData
            /// <summary>
            /// Ключ внешних данных заказа.
            /// </summary>
            public string Key { get; }

            /// <summary>
            /// Строка сохраняемых (изменяемых) данных.
            /// </summary>
            public string Data { get; }

            /// <summary>
            /// Идентификатор заказа внешних данных.
            /// </summary>
            public Guid OrderId { get; }

            /// <summary>
            /// Видны ли данные для всех.
            /// </summary>
            public bool IsPublic { get; set; }
            
            /// <summary>
            /// Устанавливать ли флаг IsPublic в false, если заказ был закрыт
            /// </summary>
            public bool SwitchPublicToPrivateWhenOrderClosed { get; }
            
            /// <summary>
            /// Данные для доступа к заказу
            /// </summary>
            public ICredentials Credentials { get; }
            #endregion
        }
        #endregion
        
        #region Private Fields
        /// <summary>
        /// Attempt starts at 1 and is raised before this check on every one-second tick, so an
        /// entry is dropped on its 2999th tick, about 50 minutes after it was queued.
        /// </summary>
        private const int MaxAttempts = 3000;
        private readonly IDisposable _customDataCleanerSub;
        
        private readonly IOperationService _operationService;
        private readonly ICredentials _credentials;
        private readonly IAppCache _appCache;
        private readonly Serilog.ILogger _logger;
        /// <summary>
        /// Plain list, read and changed only inside _externalDataLock by the Set/Delete methods and
        /// by the timer callback.
        /// </summary>
        private readonly List<RetryOrderData> _retryQueue;
        private readonly Timer _retryTimer;
        private readonly Timer _customDataExpirationTimer;
        /// <summary>
        /// _externalDataLock serializes order external-data writes with the retry queue.
        /// _customDataLock only wraps the AddOrUpdateCustomData calls.
        /// </summary>
        private readonly object _externalDataLock = new object();
        private readonly object _customDataLock = new object();
        #endregion
        
        #region Public Services
        /// <summary>
        /// Настройки для кэша по умолчанию 
        /// </summary>
        public ExternalDataCacheOptions DefaultExternalDataCacheOptions { get; set; } = new ExternalDataCacheOptions();
        #endregion
        
        #region .ctor
        public ExternalDataService(
            IOperationService operationService, 
            INotificationService notificationService,
            ICredentials credentials, 
            IAppCache appCache, 
            Serilog.ILogger logger)
        {
            _operationService = operationService;
            _credentials = credentials;
            _appCache = appCache;
            _logger = logger;
            // The defaults carry this service's credentials and operation service, so the "??
            // _operationService" fallbacks elsewhere normally resolve to these unless a caller
            // replaces the property.
            DefaultExternalDataCacheOptions = new ExternalDataCacheOptions {
                Credentials = _credentials,
                OperationService = _operationService
            };
            // The retry timer starts immediately and then ticks every second. The expiration timer
            // also runs once at construction.
            _retryQueue = new List<RetryOrderData>();
            
            // Каждую секунду проверяем не был ли закрыт заказ, и нужно ли удалять данные 
            _retryTimer = new Timer(RetryChangeExternalData, null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            // Каждые 2 часа проверим может ли данные в CustomData быть уничтожены 
            _customDataExpirationTimer = new Timer(CustomDataExpirationCheck, null, TimeSpan.Zero, TimeSpan.FromMinutes(120));
            // Подписываемся на событие, которое срабатывает, когда iiko хочет удалить кастомные данные
            _customDataCleanerSub = notificationService.BeforeCustomDataClear.Subscribe(OnCleanCustomData);
        }
        #endregion

        #region IExternalDataService
        /// <inheritdoc />
        public void SetCustomData(string key, string value, IOrder order = null, CacheExpirationOptions cacheExpiration = null)
        {
            // A null expiration falls back to the default options' ExpirationOptions.
            cacheExpiration ??= DefaultExternalDataCacheOptions.ExpirationOptions;
            var operationService = DefaultExternalDataCacheOptions.OperationService ?? _operationService;

            // The raw value is replaced by the JSON of a new DataEntry, so rewriting a key
            // restarts both its creation and last-access clocks. TryGetCustomData and
            // CustomDataExpirationCheck rely on this envelope.
            value = new DataEntry(value)
            {
                Expiration = cacheExpiration.CacheExpiration,
                UseSlidingExpiration = cacheExpiration.UseSlidingExpiration 
            }.ToJson(Formatting.Indented);
            
            // Without an order the key is used as given. With one it becomes "key-orderId", the
            // same form TryGetOrderExternalData looks up.
            if (order != null)
            {
                key = GetCacheKey(key, order);
            }
            
            lock (_customDataLock)
            {
                operationService.AddOrUpdateCustomData(key, value);
            }
        }
        
        /// <inheritdoc />
        public string TryGetCustomData(string key, IOrder order = null)
        {
            // Must build the key the same way as SetCustomData, otherwise the lookup misses.
            var operationService = DefaultExternalDataCacheOptions.OperationService ?? _operationService;
            if (order != null)
                key = GetCacheKey(key, order);
            
            var customData = operationService.TryGetCustomData(key);
            // A record that is empty, not JSON, or has no Expiration field yields null here, so
            // values written by other code are ignored.
            var valueEntry = TryGetDataEntryFromCustomDataItem(customData);

            //Если объект не является объектом DataEntry, значит он записан не через эту перегрузку
            if (valueEntry == null)
                return null;
            
            // Only sliding entries are rewritten on read. The new LastAccessedAt pushes their
            // expiry forward in CustomDataExpirationCheck, while absolute entries keep their
            // creation-based deadline.
            if (valueEntry.UseSlidingExpiration)
            {
                valueEntry.LastAccessedAt = DateTime.UtcNow;    
                lock (_customDataLock)
                {
                    operationService.AddOrUpdateCustomData(key, valueEntry.ToJson(Formatting.Indented));       
                }
            }
            
            return valueEntry.Value;
        }
        #endregion
        
        #region IExternalDataWarehouse
        /// <inheritdoc />
        public void DeleteOrderExternalData(string key, IOrder order, IOperationService operationService = null)
        {
            // Использовать переданный экземпляр IOperationService, если не был указан - DefaultCacheOptions, если не был указан в DefaultCacheOptions - _operationService
            operationService ??= DefaultExternalDataCacheOptions.OperationService ?? _operationService;
            // Only the id is kept. Inside the lock the order is read again so the delete acts on
            // the current front state.
            var orderId = order.Id;

            lock (_externalDataLock)
            {
                try
                {
                    // When the order is not found, the delete is queued for the timer instead of
                    // failing the call.
                    order = _operationService.TryGetOrderById(orderId);
                    if (order != null)
                    {
                        operationService.DeleteOrderExternalData(key, order, _credentials);
                    }
                    else
                    {
                        _retryQueue.Add(new RetryOrderData(key, orderId, _credentials));
                    }
                }
                catch (Exception ex)
                {
                    _logger.WithoutSentry().Warning("Не удалось удалить данные в заказе {Num}:{Id} по ключу {Key}. Ошибка: {ExMsg}",
                        order.Number, order.Id, key, ex.Message);
                    // Any failure, including one thrown by the delete itself, leaves a Delete
                    // entry queued for retry.
                    _retryQueue.Add(new RetryOrderData(key, orderId, _credentials));
                }
            }
        }

        /// <inheritdoc />
        public void SetOrderExternalData(string key, string value, IOrder order, ExternalDataCacheOptions options = null)
        {
            // When options is null the shared default object itself is used, so the fallbacks
            // below write into DefaultExternalDataCacheOptions.
            options ??= DefaultExternalDataCacheOptions;
            // Использовать переданные Credentials, если не был указан - DefaultCacheOptions, если не был указан в DefaultCacheOptions - _credentials
            options.Credentials ??= _credentials;
            // Использовать переданный экземпляр IOperationService, если не был указан - DefaultCacheOptions, если не был указан в DefaultCacheOptions - _operationService
            options.OperationService ??= DefaultExternalDataCacheOptions.OperationService ?? _operationService;

            // Если вдруг заказ был передан как null
            if (order is null)
            {
                _logger.Information("[{ServiceName}] Установка в память заказа была вызвана для пустого заказа, установка будет пропущена.", nameof(ExternalDataService));
                return;
            }

            // The value is cached before the order write, so TryGetOrderExternalData can return it
            // even while the order write waits in the retry queue. Any CacheType other than
            // AppCache falls through to CustomData.
            switch (options.CacheType)
            {
                case CacheType.AppCache:
                    // Exactly one expiration kind is set. For example, a 30-minute CacheExpiration
                    // with sliding on evicts 30 minutes after the last access; with sliding off it
                    // evicts 30 minutes after the add.
                    _appCache.Add(
                        GetCacheKey(key, order),
                        value,
                        new MemoryCacheEntryOptions
                        {
                            AbsoluteExpirationRelativeToNow = options.ExpirationOptions.UseSlidingExpiration
                                ? null
                                : options.ExpirationOptions.CacheExpiration,
                            SlidingExpiration = options.ExpirationOptions.UseSlidingExpiration
                                ? options.ExpirationOptions.CacheExpiration
                                : null
                        }
                    );
                    break;
                
                default:
                case CacheType.CustomData:
                    SetCustomData(key, value, order, options.ExpirationOptions);
                    break;
            }
            
            // The order is read again by id inside the lock, so the status check below sees the
            // current state rather than the caller's snapshot.
            var orderId = order.Id;
            
            //Выполняем запись в ожидании, когда фронт вернет объект
            lock (_externalDataLock)
            {
                try
                {
                    order = options.OperationService.TryGetOrderById(orderId);
                    if (order is not null)
                    {
                        // Public data for a closed order is either rewritten as private or
                        // skipped. Either way the cached copy from above stays readable.
                        if (order.Status == OrderStatus.CLOSED && options.IsPublic)
                        {
                            if (options.SwitchPublicToPrivateWhenOrderClosed)
                            {
                                _logger.Information("[{ServiceName}] Публичные данные по ключу {Key} будут установлены как приватные в памяти заказа [{Num}:{Id}], так как он был закрыт.",
                                    nameof(ExternalDataService), key, order.Number, order.Id);
                                options.OperationService.AddOrderExternalData(key, value, false, order, options.Credentials);   
                            }
                            else
                            {
                                _logger.Information("[{ServiceName}] Публичные данные по ключу {Key} не будут установлены в памяти заказа [{Num}:{Id}], так как он был закрыт.",
                                    nameof(ExternalDataService), key, order.Number, order.Id);
                            }
                        }
                        else
                        {
                            options.OperationService.AddOrderExternalData(key, value, options.IsPublic, order, options.Credentials);
                        }
                    }
                    else
                    {
                        // A missing order queues a Set entry carrying all options, so the timer
                        // can apply the same closed-order rules later.
                        _retryQueue.Add(new RetryOrderData(key, value, orderId, options.IsPublic, options.SwitchPublicToPrivateWhenOrderClosed, options.Credentials));
                    }
                    
                }
                catch (ConstraintViolationException ex)
                {
                    /***
                         * Данные можно установить только для гостей заказа. Переданы данные для несуществующего Я.Лавка гостя
                         * Обработку можно было бы убрать перенеся проверку в гостя: "guest.Organization == null" но данный способ вызывает Exception,
                         * пришлось отлавливать по конкретному случаю, однако разработчики OpenApi говорят что этот способ является рекомендованным,
                         * так как разработчики OpenApi полагают что проверяья код питона на сервере это бессмысленно 
                     */
                    if (!ex.Message.Contains("GuestsCount"))
                    {
                        // Only constraint violations whose message lacks "GuestsCount" are queued.
                        // Those that mention it are logged below and dropped, and the value
                        // survives only in the cache.
                        _logger.Error(ex, "[{ServiceName}] При безопасной установке в ExtData произошла ошибка {ErMsg}, данные временно сохранены в памяти.",
                            nameof(ExternalDataService), ex.Message);
                        _retryQueue.Add(new RetryOrderData(key, value, orderId, options.IsPublic, options.SwitchPublicToPrivateWhenOrderClosed, options.Credentials));       
                    }
                    else
                    {
                        _logger.Information(ex, "[{ServiceName}] При безопасной установке в ExtData произошла ошибка {ErMsg}, данные будут сохранены только в памяти.",
                            nameof(ExternalDataService), ex.Message);
                    }
                }
                catch (Exception ex) when (ex is EntityAlreadyInUseException || ex is EntityModifiedException)
                {
                    // The order is locked by an edit, so the write is queued and the timer retries
                    // it.
                    _logger.Information("[{ServiceName}] Не удалось положить данные по ключу {Key} в память заказа [{Number}:{Id}] т.к. он редактируется, данные временно сохранены в памяти.",
                        nameof(ExternalDataService), key, order.Number, order.Id);
                    _retryQueue.Add(new RetryOrderData(key, value, orderId, options.IsPublic, options.SwitchPublicToPrivateWhenOrderClosed, options.Credentials));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "[{ServiceName}] При безопасной установке в ExtData произошла ошибка {ErMsg}, данные временно сохранены в памяти.",
                        nameof(ExternalDataService), ex.Message);
                    _retryQueue.Add(new RetryOrderData(key, value, orderId, options.IsPublic, options.SwitchPublicToPrivateWhenOrderClosed, options.Credentials));
                }
            }
        }
        
        /// <inheritdoc />
        public string TryGetOrderExternalData(string key, IOrder order)
        {
            //Пытаемся получить данные из АпКэша
            if (_appCache.TryGetValue<string>(GetCacheKey(key,order), out var result))
                return result;
            
            //Пытаемся получить данные из CustomData
            var externalDataFromCustomData = TryGetCustomData(key, order);
            // Reached only when the app cache has nothing. A CustomData hit also refreshes a
            // sliding lifetime before returning.
            if (externalDataFromCustomData != null)
                return externalDataFromCustomData;
            
            //Получаем данные
            var operationToUse = DefaultExternalDataCacheOptions.OperationService ?? _operationService;
            
            // Last fallback is the order's own external data. A missing order or any other error
            // returns null instead of throwing.
            try
            {
                return operationToUse.TryGetOrderExternalDataByKey(order, key);
            }
            catch (EntityNotFoundException)
            {
                _logger.Debug("[{ServiceName}] Заказ [{OrderId}] не найден при попытке получить ExternalData по ключу {Key}",
                    nameof(ExternalDataService), order?.Id, key);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "[{ServiceName}] Ошибка при получении ExternalData по ключу {Key} для заказа [{OrderId}]: {ErrorMessage}", 
                    nameof(ExternalDataService), key, order?.Id, ex.Message);
                return null;
            }
        }
        #endregion
        
        #region Private Methods
        /// <summary>
        /// Runs on a timer thread each second and takes _externalDataLock, so it never interleaves
        /// with Set/Delete adding entries.
        /// </summary>
        private void RetryChangeExternalData(object state)
        {
            lock (_externalDataLock)
            {
                var operationService = DefaultExternalDataCacheOptions.OperationService ?? _operationService;
                
                // Walks backwards so RemoveAt(i) only shifts entries already visited. For example,
                // with [A,B,C], removing C at index 2 leaves A and B at indices 0 and 1 for the
                // next steps.
                for (var i = _retryQueue.Count - 1; i >= 0; i--)
                {
                    var orderInfo = _retryQueue[i];

                    orderInfo.Attempt++;
                    
                    if (orderInfo.Attempt >= MaxAttempts)
                    {
                        _logger.WithoutSentry().Warning("[{ServiceName}] Действие: {Action}. Данные по ключу {Key} не будут изменены в памяти заказа {Id}, т.к. достигнут лимит попыток установки.", 
                            nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, orderInfo.OrderId);
                        _retryQueue.RemoveAt(i);
                        continue;
                    }

                    // A missing order, a deleted order, or a closed order with public data and no
                    // switch flag removes the entry. Otherwise the stored action is applied.
                    var order = operationService.TryGetOrderById(orderInfo.OrderId);
                    try
                    {
                        if (order is null)
                        {
                            _logger.Information("[{ServiceName}] Действие: {Action}. Данные по ключу {Key} не будут изменены в памяти заказа {Id} так как он не был найден.", 
                            nameof(ExternalDataService),orderInfo.ActionType, orderInfo.Key, orderInfo.OrderId);
                            _retryQueue.RemoveAt(i);
                            continue;
                        }
                        if (order.Status == OrderStatus.DELETED)
                        {
                            _logger.Information("[{ServiceName}] Действие: {Action}. Данные по ключу {Key} не будут изменены в память заказа [{Num}:{Id}] так как он был удален.",
                                nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, order.Number, order.Id);
                            _retryQueue.RemoveAt(i);
                            continue;
                        }
                        if (order.Status == OrderStatus.CLOSED && orderInfo.IsPublic)
                        {
                            if (orderInfo.SwitchPublicToPrivateWhenOrderClosed)
                            {
                                // The flag is changed on the queued entry itself, so any later
                                // retry of this entry also writes privately.
                                orderInfo.IsPublic = false;
                                _logger.Information("[{ServiceName}] Действие: {Action}. для закрытого заказа [{Num}:{Id}] запись по ключу {Key} выполняется как private вместо public.",
                                    nameof(ExternalDataService), orderInfo.ActionType, order.Number, order.Id, orderInfo.Key);
                            }
                            else
                            {
                                _logger.Information("[{ServiceName}] Действие: {Action}. Публичные данные по ключу {Key} не будут изменены в памяти заказа [{Num}:{Id}] так как он был закрыт.",
                                    nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, order.Number, order.Id);
                                _retryQueue.RemoveAt(i);
                            
                                continue;
                            }
                        }

                        // Delete entries carry no Data, and Set entries write Data with the
                        // current IsPublic.
                        if (orderInfo.ActionType == ActionType.Delete)
                        {
                            operationService.DeleteOrderExternalData(orderInfo.Key, order, orderInfo.Credentials);
                        }
                        else if (orderInfo.ActionType == ActionType.Set)
                        {
                            operationService.AddOrderExternalData(orderInfo.Key, orderInfo.Data, orderInfo.IsPublic, order, orderInfo.Credentials);
                        }
                        
                        _logger.Information("[{ServiceName}] Действие: {Action}. Данные по ключу {Key} успешно изменены в памяти заказа [{Num}:{Id}]", 
                            nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, order.Number, order.Id);
                        // Success removes the entry. Exceptions below decide whether it stays for
                        // the next tick.
                        _retryQueue.RemoveAt(i);
                    }
                    
                    /***
                     * Данные можно установить только для гостей заказа. Переданы данные для несуществующего Я.Лавка гостя
                     * Обработку можно было бы убрать перенеся проверку в гостя: "guest.Organization == null" но данный способ вызывает Exception,
                     * пришлось отлавливать по конкретному случаю, однако разработчики OpenApi говорят что этот способ является рекомендованным,
                     * так как разработчики OpenApi полагают что проверяья код питона на сервере это бессмысленно 
                     */
                    catch (ConstraintViolationException ex)
                    {
                        _logger.WithoutSentry().Error(ex, "[{ServiceName}] Действие: {Action}. Не удалось изменить данные по ключу {Key} в память заказа [{Num}:{Id}]",
                            nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, order.Number, order.Id);
                        // A constraint violation is treated as final and the entry is dropped.
                        _retryQueue.RemoveAt(i);
                    }
                    catch (EntityAlreadyInUseException)
                    {
                    }
                    catch (EntityModifiedException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // In-use, modified and all other exceptions leave the entry queued, so it
                        // is tried again each tick until MaxAttempts is reached.
                        _logger.Error(ex, "[{ServiceName}] Действие: {Action}. Не удалось изменить данные по ключу {Key} в память заказа [{Num}:{Id}]: {ErMsg}",
                            nameof(ExternalDataService), orderInfo.ActionType, orderInfo.Key, order.Number, order.Id, ex.Message);
                    }
                }
            }
        }
        
        /// <summary>
        /// Возвращает ключ для кэширования.
        /// </summary>
        /// <param name="key">Базовый ключ.</param>
        /// <param name="order">Заказ.</param>
        /// <returns>Ключ для кэширования.</returns>
        private string GetCacheKey(string key, IOrder order)
        {
            // For example, key "bonus" and an order with id G give "bonus-G". Both the app cache
            // and CustomData use this form.
            return $"{key}-{order.Id}";
        }
        #endregion
        
        #region CustomData
        #region Private class
        private enum ActionType
        {
            Set,
            Delete
        }

        /// <summary>
        /// JSON envelope stored as a CustomData value. Required.Always on Expiration makes
        /// deserialization throw for JSON without that field, which the caller turns into null.
        /// </summary>
        private class DataEntry
        {
            public DataEntry(string value)
            {
                Value = value;
                CreatedAt = DateTime.UtcNow;
                LastAccessedAt = CreatedAt;
            }
            
            public string Value { get; }
            public DateTime CreatedAt { get; set; }
            public DateTime LastAccessedAt { get; set; }
            [JsonProperty(Required = Required.Always)]
            public TimeSpan Expiration { get; set; }
            public bool UseSlidingExpiration { get; set; }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Sliding entries expire relative to the last access, others relative to creation. For
        /// example, Expiration 1 h, created at t and read at t+30 min: a sliding entry expires
        /// after t+90 min, an absolute one after t+60 min.
        /// </summary>
        private void CustomDataExpirationCheck(object state)
        {
            try
            {
                var operationService = DefaultExternalDataCacheOptions.OperationService ?? _operationService;
                var allData = _operationService.GetAllCustomData();
                var removedCount = 0;

                foreach (var record in allData)
                {
                    var wrapper = TryGetDataEntryFromCustomDataItem(record.Value);
                    if (wrapper == null) 
                        continue; // Не наш формат

                    bool isExpired;
                    if (wrapper.UseSlidingExpiration)
                    {
                        isExpired = DateTime.UtcNow > (wrapper.LastAccessedAt + wrapper.Expiration);
                    }
                    else
                    {
                        isExpired = DateTime.UtcNow > (wrapper.CreatedAt + wrapper.Expiration);
                    }

                    if (!isExpired) continue;

                    // Removal is by the record's stored key, so entries written with or without an
                    // order are handled alike.
                    operationService.TryRemoveCustomData(record.Key);
                    removedCount++;
                }

                _logger.Debug("[CustomData] Всего записей: {Count}. Было удалено: {Removed}", allData.Count, removedCount);
            }
            catch (ExternalOperationFailedException ex)
            {
                // A busy or timed-out front is logged only at debug level. The next run, 120
                // minutes later, tries again.
                _logger.Debug(ex, "[CustomData] Не удалось получить данные (таймаут/занятость фронта).");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "[CustomData] Ошибка при очистке кэша.");
            }
        }
        
        /// <summary>
        /// Делает попытку конвертировать строку в объект DataEntry, чтобы обработать данные в CustomData
        /// </summary>
        /// <param name="item">Данные которые мы конвертируем</param>
        /// <returns>null - если попытка конвертации не удалась или объект является null, либо же конвертированный объект</returns>
        private DataEntry TryGetDataEntryFromCustomDataItem(string item)
        {
            // Any parse failure, including a missing Expiration, returns null, so callers treat
            // the record as foreign data.
            try
            {
                if (string.IsNullOrWhiteSpace(item))  
                    return null;
                
                 return item.GetObjectFromJson<DataEntry>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Handler for the front's custom-data clear notification. The dictionary it receives is
        /// not examined.
        /// </summary>
        private IReadOnlyCollection<string> OnCleanCustomData(IDictionary<string, string> dictionary)
        {
            //Разрешаем полную очистку
            return null;
        }
        #endregion
        #endregion
        
        #region Dispose
        /// <summary>
        /// After the timers are disposed, entries still in the retry queue are no longer processed.
        /// </summary>
        public void Dispose()
        {
            _retryTimer?.Dispose();
            _customDataExpirationTimer?.Dispose();
            _customDataCleanerSub?.Dispose();
        }
        #endregion
    }
}
