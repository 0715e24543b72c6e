// Stand-in for iikoFront's common data contracts (Resto.Front.Api.Data.Common, API V8).
using System;

namespace Resto.Front.Api.Data.Common
{
    /// <summary>
    /// Сущность iikoFront с идентификатором.
    /// </summary>
    public interface IEntity
    {
        Guid Id { get; }
    }
}
