using System;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Обработчик событий, живущий всё время работы плагина.
/// </summary>
public interface IEventsHandler : IDisposable
{
}
