/*
 * Keeps arbitrary values in a LiteDB file on disk, keyed by a string optionally combined with a
 * Guid. Each value is stamped with its write time so that stale entries can be purged.
 * InitializeDataBase opens or creates LocalCacheData/LocalCacheData.db under the terminal's
 * configs directory, and must run before Insert, Get, Remove, Clear or ClearOldData. Until it has
 * run, each of those methods catches the resulting exception, logs an error and does nothing, and
 * Get returns default. Successful operations slower than 800 ms are also reported as warnings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LiteDB;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Serilog;

namespace Plugin.Sdk.Services
{
    public class LocalCacheService : ILocalCacheService
    {
        private readonly ILogger _logger;
        private readonly GeneralTerminalInfo _generalTerminal;
        private LiteDatabase _liteDatabase;
        private ILiteCollection<CachedItem> _collection;

        public LocalCacheService(GeneralTerminalInfo generalTerminal, ILogger logger)
        {
            _generalTerminal = generalTerminal;
            _logger = logger;
        }
        
        /// <summary>
        /// Creates the directory if needed, opens the database and then deletes entries older than
        /// seven days. Failures are logged as Fatal and not rethrown, so a failure before the
        /// collection is obtained leaves _collection null.
        /// </summary>
        internal void InitializeDataBase()
        {
            try
            {
                var cacheDirectory = Path.Combine(_generalTerminal.ConfigsDirectoryPath, "LocalCacheData");
                if (!Directory.Exists(cacheDirectory))
                {
                    Directory.CreateDirectory(cacheDirectory);
                }
                
                var databasePath = Path.Combine(cacheDirectory, "LocalCacheData.db");
                _liteDatabase = new LiteDatabase(databasePath);
                _collection = _liteDatabase.GetCollection<CachedItem>("cache");
                
                ClearOldData(TimeSpan.FromDays(7));
            }
            catch (Exception e)
            {
                _logger?.Fatal(e, "Не удалось запустить сервис локального кеширования: {ErMsg}", e.Message);
            }
        }
        
        public void Insert<T>(string key, T data, Guid id = default)
        {
            // The stopwatch covers the database call and the Information log; LogElapsedTime is
            // reached only on success, so failed operations are never reported as slow.
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var liteKey = new BsonValue(GetCacheKey(key, id));
            try
            {
                // http://www.litedb.org/api/upsert/
                var cachedItem = new CachedItem
                {
                    Data = data,
                    CreatedAt = DateTimeOffset.UtcNow
                };
                // Upsert with an explicit id overwrites any entry under the same key, and
                // CreatedAt is reset, so the age used by ClearOldData counts from the last write.
                _collection.Upsert(liteKey, cachedItem);

                _logger?.Information("[{Service}] По ключу {CacheKey} было записано значение {@Data}", nameof(LocalCacheService), cacheKey, data);
                
                LogElapsedTime(sw);
            }
            catch (Exception e)
            {
                _logger?.Error(e, 
                    "[{Service}] При записи в локальный кэш по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                    nameof(LocalCacheService),
                    cacheKey,
                    e.Message);
            }
        }

        public T Get<T>(string key, Guid id = default)
        {
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var liteKey = new BsonValue(GetCacheKey(key, id));
            try
            {
                var wrapper = _collection.FindById(liteKey);
                LogElapsedTime(sw);
                // A missing entry or null Data returns default(T); a stored value that cannot be
                // cast to T throws InvalidCastException, which the catch below turns into an error
                // log and default(T).
                return wrapper?.Data == null ? default(T) : (T)wrapper.Data;
            }
            catch (Exception e)
            {
                _logger?.Error(e, 
                    "[{Service}] При получении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                    nameof(LocalCacheService),
                    cacheKey,
                    e.Message);
                return default(T);
            }
        }

        public void Remove(string key, Guid id = default)
        {
            var sw = Stopwatch.StartNew();
            var cacheKey = GetCacheKey(key, id);
            var liteKey = new BsonValue(GetCacheKey(key, id));
            try
            {
                // The bool result of Delete is ignored, so removing a key that does not exist is
                // logged as a completed removal.
                _collection.Delete(liteKey);
                _logger?.Information("[{Service}] По ключу {CacheKey} было удалено значение", nameof(LocalCacheService), cacheKey);
                
                LogElapsedTime(sw);
            }
            catch (Exception e)
            {
                _logger?.Error(e, 
                    "[{Service}] При удалении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}",
                    nameof(LocalCacheService),
                    cacheKey,
                    e.Message);
            }
        }
        
        public void Clear()
        {
            var sw = Stopwatch.StartNew();
            try
            {
                // DeleteAll returns how many documents were removed, and that number goes into the
                // log.
                var deletedCount = _collection.DeleteAll();
                            
                _logger?.Information("[{Service}] Локальный кэш был полностью очищен, записей удалено: {Count}", 
                    nameof(LocalCacheService), 
                    deletedCount);
                LogElapsedTime(sw);
            }
            catch (Exception e)
            {
                _logger?.Error(e, 
                    "[{Service}] При полной очистке локального кэша произошла ошибка: {ErrorMessage}",
                    nameof(LocalCacheService),
                    e.Message);
            }
        }

        public void ClearOldData(TimeSpan staleThreshold)
        {
            var sw = Stopwatch.StartNew();
            // Example: with 7 days, every entry written more than 168 hours before now is removed,
            // and the log reports 168 hours.
            var threshold = DateTimeOffset.UtcNow.Subtract(staleThreshold);
            try
            {
                // The count in the log comes from this query; DeleteMany repeats the same filter
                // to remove the entries, and nothing is logged when none match.
                var soonExpiring = _collection.Find(i => i.CreatedAt < threshold).ToList();
                if (soonExpiring.Count > 0)
                {
                    _collection.DeleteMany(i => i.CreatedAt < threshold);
                    _logger?.Information("[{Service}] Было удалено {KeysCount} ключей, созданных ранее чем {Hours} часов назад", 
                        nameof(LocalCacheService),
                        soonExpiring.Count, 
                        staleThreshold.TotalHours);
                }

                LogElapsedTime(sw);
            }
            catch (Exception e)
            {
                _logger?.Error(e, 
                    "[{Service}] При удалении данных из локального кэша по временному промежутку произошла ошибка: {ErrorMessage}",
                    nameof(LocalCacheService),
                    e.Message);
            }
        }
        
        /// <summary>
        /// Example: key "orders" with Guid.Empty stays "orders"; with a non-empty id it becomes
        /// "orders-" followed by the Guid in its dashed form.
        /// </summary>
        private string GetCacheKey(string key, Guid id) => id != Guid.Empty ? $"{key}-{id}" : key;

        
        private void LogElapsedTime(Stopwatch sw)
        {
            var maxTime = TimeSpan.FromMilliseconds(800);
            if (sw.Elapsed <= maxTime) 
                return;
            
            // Frame 1 of a trace taken here is the method that called LogElapsedTime, such as
            // Insert, and its name identifies the slow operation in the warning.
            var trace = new StackTrace();
            // Example: 1.5 seconds is written with three decimals as 1.500; an elapsed time at or
            // below 800 ms logs nothing.
            _logger?.Warning("[{Service}] На операцию {MethodName} было затрачено {Elapsed} сек.", nameof(LocalCacheService), trace.GetFrame(1)?.GetMethod().Name, sw.Elapsed.TotalSeconds.ToString("F3"));
        }
        
        /// <summary>
        /// Wrapper stored per document: Data holds the caller's value as object, and CreatedAt
        /// holds the UTC write time that ClearOldData filters on; the cache key is the document id,
        /// not a field here.
        /// </summary>
        private class CachedItem
        {
            public object Data { get; set; }
            public DateTimeOffset CreatedAt { get; set; }
        }
    }
}
