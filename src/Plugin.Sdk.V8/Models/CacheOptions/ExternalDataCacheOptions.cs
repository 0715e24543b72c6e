using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin.Sdk.Models.CacheOptions
{
    /// <summary>
    /// Настройки записи внешних данных заказа.
    /// </summary>
    public class ExternalDataCacheOptions
    {
        /// <summary>
        /// Данные видны другим плагинам.
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        /// Для закрытого заказа записывать публичные данные как приватные (иначе не записывать).
        /// </summary>
        public bool SwitchPublicToPrivateWhenOrderClosed { get; set; }

        /// <summary>
        /// Где хранится копия данных.
        /// </summary>
        public CacheType CacheType { get; set; }

        /// <summary>
        /// Срок жизни копии.
        /// </summary>
        public CacheExpirationOptions ExpirationOptions { get; set; } = new CacheExpirationOptions();

        /// <summary>
        /// Права для записи в заказ; null — права плагина.
        /// </summary>
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Операции iikoFront; null — операции плагина.
        /// </summary>
        public IOperationService OperationService { get; set; }
    }
}
