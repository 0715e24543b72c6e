using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Finds products by GUID or by article number. The number map and the host product id list are
    /// both cached, so repeated lookups do not rescan the assortment.
    /// </summary>
    public class AssortmentService : IAssortmentService
    {
        private readonly IOperationService _operationService;
        private readonly IAppCache _cache;
        private readonly ILogger _logger;
        
        public AssortmentService(IOperationService operationService, IAppCache cache, ILogger logger)
        {
            _operationService = operationService;
            _cache = cache;
            _logger = logger;
        }

        /// <inheritdoc />
        public IProduct GetProductByIdentifier(string identifier)
        {
            //Если gid, то пытаемся найти так
            if (Guid.TryParse(identifier, out var gid))
            {
                // Text that parses as a GUID is looked up only by id. A miss here does not fall
                // back to the article number.
                return _operationService.TryGetProductById(gid);
            }
            
            //Если не получилось, то пытаемся найти по артикулу' 
            return GetProductByNumber(identifier);
        }

        /// <inheritdoc />
        public IProduct GetProductByNumber(string number)
        {
            //Получаем словарь с артикулами
            var allProductNumbers = GetProductsDictionary();

            //Если не удалось получить артикулы
            if (!allProductNumbers.TryGetValue(number, out var gid))
                return null;
            
            //Если удалось, то получаем
            return _operationService.TryGetProductById(gid);
        }

        /// <inheritdoc />
        public Dictionary<string, Guid> GetProductsDictionary()
        {
            // Built once under a fixed key and kept for 12 hours, so number lookups do not see
            // products added or renumbered within that time.
            return _cache.GetOrAdd("GetOrAddProductsDictionary", entry =>
            {
                var stopwatch = Stopwatch.StartNew();
                var processedCount = 0;

                try
                {
                    // Таймаут жизни записи в кэше
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddHours(12);

                    // Словарь для хранения падежей (ключ — номер, значение — первый попавшийся ID)
                    // Используем OrdinalIgnoreCase для защиты, но Number у IProduct всё равно case-sensitive
                    var productsDictionary = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
                    // Only active products take part, so a number used only by inactive products
                    // is not found.
                    var products = _operationService.GetActiveProducts();

                    foreach (var product in products)
                    {
                        // Пропускаем товары без номера
                        if (string.IsNullOrEmpty(product.Number))
                            continue;

                        var number = product.Number; // Копия для читаемости

                        // ПРАВИЛО ИНТЕГРАЦИИ: Если номер уже есть в словаре — игнорируем дубликат
                        if (productsDictionary.ContainsKey(number))
                            continue;

                        // Добавляем в словарь только уникальные числа
                        productsDictionary[number] = product.Id;

                        processedCount++;
                    }
                    
                    stopwatch.Stop();
                    _logger.Information("Operation GetProductsDictionary took {ElapsedMs} ms. Processed {TotalCount} products. Final unique count: {UniqueCount}", 
                        stopwatch.ElapsedMilliseconds, processedCount, productsDictionary.Count);

                    return productsDictionary;
                }
                catch (Exception ex)
                {
                    stopwatch.Stop();
                    _logger.Error(ex, "Failed to build products dictionary. Operation took {ElapsedMs} ms", 
                        stopwatch.ElapsedMilliseconds);
                    // The error is logged with its elapsed time and then rethrown, so the caller
                    // gets the original exception.
                    throw;
                }
            });
        }

        /// <inheritdoc />
        public IReadOnlyList<Guid> GetProductIdsByHostRestraunt()
        {
            // Cached under a fixed key with no expiry set here.
            return _cache.GetOrAdd("GetProductIdsByHostRestraunt", entry =>
            {
                var stopwatch = Stopwatch.StartNew();

                // 1. Получаем секции хоста один раз (вне циклов)
                var hostGroup = _operationService.GetHostTerminalsGroup();
                // Host sections are read once before the parallel loop, so each worker only does
                // set lookups.
                var hostSections = _operationService.GetTerminalsGroupRestaurantSections(hostGroup);
                // Используем HashSet для максимально быстрого поиска (O(1))
                var sectionsSet = new HashSet<IRestaurantSection>(hostSections);

                // A concurrent bag is used because workers add results in parallel. Because of
                // this, the order of the returned ids can differ from one build to the next.
                var result = new ConcurrentBag<IProduct>();
                long itemCount = 0;

                // 2. Параллельный расчет
                Parallel.ForEach(_operationService.GetAllProducts(), product =>
                {
                    // Products whose menu sections are null are left out.
                    var includedIn = product.GetIncludedInMenuSections();
                    // Проверяем, есть ли пересечение между секциями товара и секциями хоста
                    if (includedIn != null && ContainsAny(includedIn, sectionsSet))
                    {
                        result.Add(product);
                        Interlocked.Increment(ref itemCount);
                    }
                });

                stopwatch.Stop();
                _logger.Information($"Operation GetProductIdsByHostRestraunt took {stopwatch.ElapsedMilliseconds} ms. Found {itemCount} products.");

                // Возвращаем как ReadOnlyList
                return result.Select(item => item.Id).ToList().AsReadOnly();
            });
        }

        /// <summary>
        /// Stops at the first match. An empty source gives false.
        /// </summary>
        private bool ContainsAny(IEnumerable<IRestaurantSection> source, HashSet<IRestaurantSection> set)
        {
            foreach (var item in source)
            {
                if (set.Contains(item)) return true;
            }
            return false;
        }
    }
}
