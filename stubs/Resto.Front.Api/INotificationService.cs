// Stand-in for iikoFront's INotificationService (Resto.Front.Api, API V8) and the Subscribe extension for events
// whose handlers answer the host (Resto.Front.Api.Extensions).
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace Resto.Front.Api
{
    /// <summary>
    /// События iikoFront.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Перед очисткой CustomData хостом.
        /// </summary>
        IObservable<CustomDataClearRequest> BeforeCustomDataClear { get; }
    }

    /// <summary>
    /// Запрос хоста на очистку CustomData: подписчики называют ключи, которые нужно сохранить.
    /// </summary>
    public sealed class CustomDataClearRequest
    {
        public CustomDataClearRequest(IDictionary<string, string> customData)
        {
            CustomData = customData;
        }

        public IDictionary<string, string> CustomData { get; }

        public ISet<string> KeysToKeep { get; } = new HashSet<string>();
    }

    /// <summary>
    /// События хоста в памяти.
    /// </summary>
    public sealed class InMemoryNotificationService : INotificationService
    {
        internal Subject<CustomDataClearRequest> BeforeCustomDataClearSubject { get; } = new Subject<CustomDataClearRequest>();

        public IObservable<CustomDataClearRequest> BeforeCustomDataClear => BeforeCustomDataClearSubject;
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class NotificationExtensions
    {
        /// <summary>
        /// Подписка на очистку CustomData: обработчик получает все записи и возвращает ключи, которые нужно сохранить (null — можно очистить всё).
        /// </summary>
        public static IDisposable Subscribe(this IObservable<CustomDataClearRequest> source,
            Func<IDictionary<string, string>, IReadOnlyCollection<string>> handler)
        {
            return ObservableExtensions.Subscribe(source, request =>
            {
                var keysToKeep = handler(request.CustomData);
                if (keysToKeep != null)
                {
                    request.KeysToKeep.UnionWith(keysToKeep);
                }
            });
        }
    }
}
