/*
 * Disk cache contract keyed by a string plus an optional Guid, with removal of all or stale
 * entries.
 */
using System;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Локальный кэш на диске.
/// </summary>
public interface ILocalCacheService
{
    void Insert<T>(string key, T data, Guid id = default);

    T Get<T>(string key, Guid id = default);

    void Remove(string key, Guid id = default);

    void Clear();

    void ClearOldData(TimeSpan staleThreshold);
}
