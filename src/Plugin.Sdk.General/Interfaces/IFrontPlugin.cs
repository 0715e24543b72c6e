using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Плагин, который запускает SDK: регистрирует свои зависимости и стартует после сборки контейнера.
/// </summary>
public interface IFrontPlugin
{
    /// <summary>
    /// Регистрация зависимостей плагина.
    /// </summary>
    void Configuration(ContainerBuilder builder);

    /// <summary>
    /// Запуск плагина после сборки контейнера.
    /// </summary>
    void Run(IContainer container, CompositeDisposable subscription);
}
