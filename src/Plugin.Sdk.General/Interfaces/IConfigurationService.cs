using System;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Сервис конфигурации плагина.
/// </summary>
public interface IConfigurationService<TConfig> : IDisposable where TConfig : class
{
    /// <summary>
    /// Возвращает закэшированную конфигурацию.
    /// </summary>
    TConfig Get();

    /// <summary>
    /// Загружает конфигурацию из файла.
    /// </summary>
    TConfig Load();
}
