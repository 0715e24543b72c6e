using System;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Фоновый обработчик, живущий всё время работы плагина.
/// </summary>
public interface IWorker : IDisposable
{
}
