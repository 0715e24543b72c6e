// Stand-in for iikoFront's restaurant, terminals, terminal groups and restaurant sections
// (Resto.Front.Api.Data.Organization and .Sections, API V8), with the classes the host's part fills.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization.Sections;

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminal : IEntity
    {
        string Name { get; }
    }

    public interface ITerminalsGroup : IEntity
    {
        string Name { get; }

        ITerminal MainTerminal { get; }
    }

    /// <summary>
    /// Ресторан (торговое предприятие) терминала.
    /// </summary>
    public interface IRestaurant
    {
        string Name { get; }
        string CompanyName { get; }
        string Address { get; }
        int? CrmId { get; }
        string TaxId { get; }
        string IikoUid { get; }
        string DepartmentCode { get; }
        Guid? DepartmentId { get; }
        string LegalName { get; }
        string LegalAddress { get; }
        string RegistrationNumber { get; }
    }

    public sealed class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public int? CrmId { get; set; }
        public string TaxId { get; set; }
        public string IikoUid { get; set; }
        public string DepartmentCode { get; set; }
        public Guid? DepartmentId { get; set; }
        public string LegalName { get; set; }
        public string LegalAddress { get; set; }
        public string RegistrationNumber { get; set; }
    }

    public sealed class Terminal : ITerminal
    {
        public Terminal(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }

    public sealed class TerminalsGroup : ITerminalsGroup
    {
        public TerminalsGroup(Guid id, string name, ITerminal mainTerminal, params IRestaurantSection[] sections)
        {
            Id = id;
            Name = name;
            MainTerminal = mainTerminal;
            Sections = sections;
        }

        public Guid Id { get; }

        public string Name { get; }

        public ITerminal MainTerminal { get; }

        /// <summary>
        /// Отделения ресторана этой группы терминалов.
        /// </summary>
        public IReadOnlyList<IRestaurantSection> Sections { get; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection : IEntity
    {
        string Name { get; }
    }

    public sealed class RestaurantSection : IRestaurantSection
    {
        public RestaurantSection(string name)
        {
            Name = name;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; }
    }
}
