/*
 * An IAppCache decorator over a LazyCache CachingService that writes an Information log entry with
 * the key and type name for every operation, then forwards the call unchanged. Values are never
 * logged. The cache provider and default policy are the wrapped service's own, so anything added
 * through this class or directly to the CachingService shares one store.
 */
using System;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Serilog;

namespace Plugin.Sdk.Services
{
    public class SdkAppCache : IAppCache
    {
        private readonly CachingService _cache;
        private readonly ILogger _logger;

        public SdkAppCache(CachingService cache, ILogger logger)
        {
            _cache = cache;
            _logger = logger;
        }

        public ICacheProvider CacheProvider => _cache.CacheProvider;

        public CacheDefaults DefaultCachePolicy => _cache.DefaultCachePolicy;

        public void Add<T>(string key, T item, MemoryCacheEntryOptions policy)
        {
            // Logging comes before the delegated call, so an entry appears even if the call
            // throws.
            _logger.Information("Cache ADD - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            _cache.Add<T>(key, item, policy);
        }

        public T Get<T>(string key)
        {
            _logger.Information("Cache GET - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return _cache.Get<T>(key);
        }

        public async Task<T> GetAsync<T>(string key)
        {
            _logger.Information("Cache GET_ASYNC - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return await _cache.GetAsync<T>(key);
        }

        /// <summary>
        /// The log line does not show whether the factory ran, so a hit and a miss look the same.
        /// </summary>
        public T GetOrAdd<T>(string key, Func<ICacheEntry, T> addItemFactory)
        {
            _logger.Information("Cache GET_OR_ADD - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return _cache.GetOrAdd(key, addItemFactory);
        }

        public T GetOrAdd<T>(string key, Func<ICacheEntry, T> addItemFactory, MemoryCacheEntryOptions policy)
        {
            _logger.Information("Cache GET_OR_ADD_WITH_POLICY - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return _cache.GetOrAdd(key, addItemFactory, policy);
        }

        public async Task<T> GetOrAddAsync<T>(string key, Func<ICacheEntry, Task<T>> addItemFactory)
        {
            _logger.Information("Cache GET_OR_ADD_ASYNC - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return await _cache.GetOrAddAsync(key, addItemFactory);
        }

        public async Task<T> GetOrAddAsync<T>(
            string key,
            Func<ICacheEntry, Task<T>> addItemFactory,
            MemoryCacheEntryOptions policy
        )
        {
            _logger.Information("Cache GET_OR_ADD_ASYNC_WITH_POLICY - Key: {Key}, Type: {Type}", key, typeof(T).Name);
            return await _cache.GetOrAddAsync(key, addItemFactory, policy);
        }

        /// <summary>
        /// Only the key is logged, since no type is involved.
        /// </summary>
        public void Remove(string key)
        {
            _logger.Information("Cache REMOVE - Key: {Key}", key);
            _cache.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            // Unlike the other methods, the lookup runs first so the log can include whether the
            // key was found, for example Found: False for an absent key.
            var found = _cache.TryGetValue(key, out value);

            _logger.Information("Cache TRY_GET_VALUE - Key: {Key}, Type: {Type}, Found: {Found}", key, typeof(T).Name,
                found);

            return found;
        }
    }
}
