using System.Collections.Generic;

namespace Plugin.Sdk.Models;

/// <summary>
/// Снимок ветки иерархии оргструктуры, соответствующий сущности терминала ресторана.
/// Иерархия верхнего уровня: Организация → Бренд → Юнит → Группа терминалов.
/// </summary>
public sealed class OrgStructureSnapshot
{
    /// <summary>
    /// Показывает, удалось ли связать терминал с записями оргструктуры.
    /// </summary>
    public bool IsAvailable { get; set; }

    /// <summary>
    /// Группа терминалов, к которой относится текущий терминал.
    /// </summary>
    public OrgStructureNode? TerminalGroup { get; set; }

    /// <summary>
    /// Юнит, к которому относится группа терминалов.
    /// </summary>
    public OrgStructureNode? Unit { get; set; }

    /// <summary>
    /// Бренд верхнего уровня для юнита.
    /// </summary>
    public OrgStructureNode? Brand { get; set; }

    /// <summary>
    /// Организация верхнего уровня.
    /// </summary>
    public OrgStructureNode? Organization { get; set; }

    /// <summary>
    /// Пустой снимок (используется как fallback).
    /// </summary>
    public static OrgStructureSnapshot Empty { get; } = new();
}

/// <summary>
/// Узел иерархии оргструктуры с техническим идентификатором, именем и атрибутами.
/// </summary>
public sealed class OrgStructureNode
{
    /// <summary>
    /// Идентификатор записи.
    /// </summary>
    public System.Guid Id { get; set; }

    /// <summary>
    /// Наименование записи.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Флаг активности записи.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Пользовательские атрибуты записи (ключ → значение из атрибутов типа типа).
    /// </summary>
    public Dictionary<string, string>? Attributes { get; set; }
}

/// <summary>
/// Описывает набор атрибутов типа ContextAttribute, который требуется заполнить для терминальных групп.
/// </summary>
public sealed class OrgStructureContextAttributeKeys
{
    /// <summary>
    /// Duplicate or empty keys are kept as given; nothing is validated here.
    /// </summary>
    public OrgStructureContextAttributeKeys(System.Collections.Generic.IReadOnlyCollection<string> keys)
    {
        // A null argument becomes an empty array, so Keys is never null. A non-null collection is
        // stored by reference, not copied, so later changes to it remain visible through Keys.
        Keys = keys ?? System.Array.Empty<string>();
    }

    /// <summary>
    /// Ключи (Key) атрибутов, в которые нужно записать значения.
    /// </summary>
    public System.Collections.Generic.IReadOnlyCollection<string> Keys { get; }
}
