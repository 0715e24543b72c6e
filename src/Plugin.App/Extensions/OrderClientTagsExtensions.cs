/*
 * Stores, reads and tests a per-client tag on an order through the external data service. All
 * three methods derive the same key from the client id, so a tag written by AddClientTag is read
 * back by passing the same order and client id.
 */
using System;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models.CacheOptions;
using Resto.Front.Api.Data.Orders;
using Plugin.Sdk.Extensions;

namespace Plugin.App.Extensions;

public static class OrderClientTagsExtensions
{
    // Метка гостя хранится во внешних данных заказа под ключом,
    // зависящим от clientId.
    public static void AddClientTag(this IOrder order, IExternalDataService externalDataService, string tag, Guid clientId)
    {
        // The value is written with ExternalData caching and a three-hour cache expiration, and a
        // repeated call for the same client uses the same key.
        externalDataService.SetOrderExternalData(
            ClientTagKey(clientId),
            tag,
            order,
            new ExternalDataCacheOptions
            {
                IsPublic = false,
                CacheType = CacheType.ExternalData,
                ExpirationOptions = new CacheExpirationOptions
                {
                    CacheExpiration = 3.Hours()
                }
            });
    }

    public static string? GetClientTag(this IOrder order, IExternalDataService externalDataService, Guid clientId)
    {
        return externalDataService.TryGetOrderExternalData(ClientTagKey(clientId), order);
    }

    public static bool IsTagExists(this IOrder order, IExternalDataService externalDataService, Guid clientId)
    {
        // Any non-null value, including an empty string, counts as an existing tag.
        return GetClientTag(order, externalDataService, clientId) != null;
    }

    /// <summary>
    /// Example key: ClientTag_ followed by the Guid in its default hyphenated form.
    /// </summary>
    private static string ClientTagKey(Guid clientId) => $"ClientTag_{clientId}";
}
