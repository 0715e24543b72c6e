using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Поиск продуктов номенклатуры iikoFront.
    /// </summary>
    public interface IAssortmentService
    {
        /// <summary>
        /// Продукт по идентификатору (GUID) или артикулу; null — не найден.
        /// </summary>
        IProduct GetProductByIdentifier(string identifier);

        /// <summary>
        /// Продукт по артикулу; null — не найден.
        /// </summary>
        IProduct GetProductByNumber(string number);

        /// <summary>
        /// Артикулы активных продуктов и их идентификаторы (при повторе артикула — первый продукт).
        /// </summary>
        Dictionary<string, Guid> GetProductsDictionary();

        /// <summary>
        /// Идентификаторы продуктов, входящих в меню отделений группы терминалов хоста.
        /// </summary>
        IReadOnlyList<Guid> GetProductIdsByHostRestraunt();
    }
}
