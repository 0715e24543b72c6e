namespace Plugin.Sdk.Models.CacheOptions
{
    /// <summary>
    /// Где, кроме заказа, хранится копия внешних данных.
    /// </summary>
    public enum CacheType
    {
        /// <summary>
        /// Кэш приложения (в памяти плагина).
        /// </summary>
        AppCache,

        /// <summary>
        /// CustomData iikoFront.
        /// </summary>
        CustomData,

        /// <summary>
        /// Внешние данные заказа (копия хранится в CustomData).
        /// </summary>
        ExternalData
    }
}
