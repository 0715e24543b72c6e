using System;

namespace Plugin.Sdk.Models.CacheOptions
{
    /// <summary>
    /// Срок жизни копии данных.
    /// </summary>
    public class CacheExpirationOptions
    {
        /// <summary>
        /// Срок жизни.
        /// </summary>
        public TimeSpan CacheExpiration { get; set; } = TimeSpan.FromDays(1);

        /// <summary>
        /// Отсчитывать срок от последнего чтения, а не от записи.
        /// </summary>
        public bool UseSlidingExpiration { get; set; }
    }
}
