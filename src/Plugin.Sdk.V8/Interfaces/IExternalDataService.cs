using Plugin.Sdk.Models.CacheOptions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Внешние данные заказа и CustomData iikoFront с кэшем и повторной записью, пока заказ занят.
    /// </summary>
    public interface IExternalDataService
    {
        /// <summary>
        /// Записывает данные в CustomData (с привязкой к заказу, если он передан) со сроком жизни.
        /// </summary>
        void SetCustomData(string key, string value, IOrder order = null, CacheExpirationOptions cacheExpiration = null);

        /// <summary>
        /// Данные из CustomData, записанные через <see cref="SetCustomData"/>; иначе null.
        /// </summary>
        string TryGetCustomData(string key, IOrder order = null);

        /// <summary>
        /// Удаляет внешние данные заказа; если заказ недоступен — повторяет позже.
        /// </summary>
        void DeleteOrderExternalData(string key, IOrder order, IOperationService operationService = null);

        /// <summary>
        /// Записывает внешние данные заказа и кэширует их; если заказ недоступен — повторяет позже.
        /// </summary>
        void SetOrderExternalData(string key, string value, IOrder order, ExternalDataCacheOptions options = null);

        /// <summary>
        /// Внешние данные заказа: из кэша приложения, из CustomData или из заказа.
        /// </summary>
        string TryGetOrderExternalData(string key, IOrder order);
    }
}
