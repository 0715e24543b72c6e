/*
 * Loads, caches, saves and broadcasts a typed configuration object. A subclass supplies the file
 * name and the default instance, and may override serialization, which is XML otherwise. Get reads
 * through a ten-minute IAppCache entry keyed by ConfigFileName. On a miss it calls Load, which
 * parses the file in the terminal's configs directory or falls back to GetDefaultConfig. Save
 * writes the file, replaces the cache entry and pushes the object to Changed. Get and Save share
 * the last published hash, and after Dispose, Get, Load and Save throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Serilog;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Базовый класс для управления конфигурацией плагинов.
    /// </summary>
    public abstract class ConfigurationService<TConfig> : IConfigurationService<TConfig> where TConfig : class
    {
        private readonly Subject<TConfig> _changed;
        private readonly GeneralTerminalInfo _generalTerminal;
        private readonly IAppCache _appCache;
        /// <summary>
        /// Absolute expiry: ten minutes after an entry is added, the next Get calls Load again and
        /// rereads the file, so edits made on disk outside Save are picked up within that window.
        /// </summary>
        private readonly MemoryCacheEntryOptions _options = new MemoryCacheEntryOptions { AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(10) };
        /// <summary>
        /// Hash of the last object sent to Changed; it starts at 0, so the first Get publishes
        /// unless the loaded object's hash happens to be 0.
        /// </summary>
        private int _lastConfigHashCode;
        private bool _disposed;

        /// <summary>
        /// Имя конфигурационного файла.
        /// </summary>
        protected abstract string ConfigFileName { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Возвращает конфиг по умолчанию.
        /// </summary>
        /// <returns>Экземпляр конфигурации по умолчанию(must be new instance object)</returns>
        protected abstract TConfig GetDefaultConfig();

        /// <summary>
        /// Инициализация сервиса.
        /// </summary>
        /// <param name="generalTerminal">Сервис общей информации.</param>
        /// <param name="appCache">Кэширование.</param>
        /// <param name="logger"> Логгер.</param>
        protected ConfigurationService(GeneralTerminalInfo generalTerminal, IAppCache appCache, ILogger logger)
        {
            _generalTerminal = generalTerminal;
            _appCache = appCache;
            Logger = logger;
            _changed = new Subject<TConfig>();
        }

        /// <summary>
        /// Wraps the subject so subscribers can only listen; values are pushed only from Get and
        /// Save, and OnCompleted arrives on Dispose.
        /// </summary>
        public IObservable<TConfig> Changed => _changed.AsObservable();

        /// <inheritdoc />
        public TConfig Get()
        {
            ThrowIfDisposed();
            // Load runs only on a cache miss or after expiry; the key is ConfigFileName, so
            // services sharing one IAppCache and one file name share one entry.
            var result = _appCache.GetOrAdd(ConfigFileName, Load, _options);
            var hashCode = result.GetHashCode();
            // Change is detected by hash alone: a cache hit returning the same instance with an
            // unchanged hash publishes nothing, while a freshly loaded object after expiry is
            // published if its hash differs.
            if (hashCode != _lastConfigHashCode)
            {
                try
                {
                    // A disposed subject throws ObjectDisposedException on OnNext; it is swallowed
                    // so Get still records the hash and returns the value.
                    _changed?.OnNext(result);
                }
                catch (ObjectDisposedException){ }
                _lastConfigHashCode = hashCode;
            }
            return result;
        }

        /// <inheritdoc />
        public virtual TConfig Load()
        {
            ThrowIfDisposed();
            var result = default(TConfig);
            try
            {
                var filePath = GetConfigFilePath();
                
                // A missing file is not an error: the default config is returned and nothing is
                // written to disk.
                if (File.Exists(filePath))
                    return result = GetConfigAsObject(File.ReadAllText(filePath));

                result = GetDefaultConfig();
                return result;
            }
            catch (Exception ex)
            {
                Logger?.Error(ex, ex.Message);
                // Read or parse failures are logged and replaced by the default, so a corrupt file
                // yields the default config instead of an exception.
                return result = GetDefaultConfig();
            }
            finally
            {
                // Runs on every exit path, so the log shows whichever object was actually
                // returned, whether file-based or default.
                Logger?.Information("Загружена локальная конфигурация {Name}: {@Config}", ConfigFileName, result);
            }
        }

        /// <summary>
        /// Сохраняет конфигурационный файл.
        /// </summary>
        /// <param name="config"> Конфиг.</param>
        public virtual void Save(TConfig config)
        {
            ThrowIfDisposed();
            try
            {
                File.WriteAllText(GetConfigFilePath(), GetConfigAsString(config), System.Text.Encoding.UTF8);
                // Reached only after the file write succeeded; if writing throws, the cache and
                // subscribers keep the old value and the error is only logged.
                _appCache.Add(ConfigFileName, config, _options);
                Logger?.Information("Локальная конфигурация {Name} сохранена: {@Config}", ConfigFileName, config);
                // Recording the hash before publishing means a following Get that returns this
                // same object from the cache does not publish it a second time.
                _lastConfigHashCode = config.GetHashCode();
                try
                {
                    _changed?.OnNext(config);
                }
                catch (ObjectDisposedException){}
            }
            catch (Exception e)
            {
                Logger?.Error(e, "An error occurred while saving the config: {ErrorMessage}", e.Message);
            }
        }
        
        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this); // подавляем финализацию
        }

        /// <summary>
        /// Вызывает метод для удаления всех автономных ресурсов.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Очищаем управляемые ресурсы
                    try
                    {
                        // Completes subscribers before disposing the subject; _disposed is set
                        // afterwards, so a second Dispose does nothing.
                        _changed?.OnCompleted();
                    }
                    catch (ObjectDisposedException){}
                    _changed?.Dispose();
                }
                _disposed = true;
            }
        }
        
        /// <summary>
        /// Проверяет, не был ли объект удален к этому моменту.
        /// </summary>
        /// <exception cref="ObjectDisposedException"></exception>
        protected void ThrowIfDisposed()
        {
            if (_disposed) 
                throw new ObjectDisposedException(GetType().Name);
        }
        
        /// <summary>
        /// Конвертирует конфиг в строковое значение.
        /// </summary>
        /// <param name="config">Объект конфига.</param>
        /// <returns>Содержимое конфига в строковом формате.</returns>
        protected virtual string GetConfigAsString(TConfig config)
        {
            return config.ToXml();
        }
        
        /// <summary>
        /// Конвертирует конфиг в объект.
        /// </summary>
        /// <param name="config">Строковое содержимое конфига.</param>
        /// <returns>Объект конфигурации.</returns>
        protected virtual TConfig GetConfigAsObject(string config)
        {
            return config.GetObjectFromXml<TConfig>();
        }

        /// <summary>
        /// Возвращает путь до конфигурационного файла.
        /// </summary>
        protected virtual string GetConfigFilePath()
        {
            // Example: ConfigsDirectoryPath "cfg" and ConfigFileName "main.xml" give
            // "cfg/main.xml" with the platform's separator.
            return Path.Combine(_generalTerminal.ConfigsDirectoryPath, ConfigFileName);
        }
    }
}
