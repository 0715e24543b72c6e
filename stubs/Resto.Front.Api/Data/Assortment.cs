// Stand-in for iikoFront's products (Resto.Front.Api.Data.Assortment, API V8), with the class the host's part fills.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization.Sections;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct : IEntity
    {
        /// <summary>
        /// Артикул.
        /// </summary>
        string Number { get; }

        string Name { get; }

        /// <summary>
        /// Отделения, в меню которых входит продукт.
        /// </summary>
        IReadOnlyCollection<IRestaurantSection> GetIncludedInMenuSections();
    }

    public sealed class Product : IProduct
    {
        private readonly IRestaurantSection[] _menuSections;

        public Product(string number, string name, bool isActive = true, params IRestaurantSection[] menuSections)
        {
            Number = number;
            Name = name;
            IsActive = isActive;
            _menuSections = menuSections;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Number { get; }

        public string Name { get; }

        /// <summary>
        /// Продукт не удалён из номенклатуры.
        /// </summary>
        public bool IsActive { get; }

        public IReadOnlyCollection<IRestaurantSection> GetIncludedInMenuSections() => _menuSections;
    }
}
