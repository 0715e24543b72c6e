using Plugin.Sdk.Models;

namespace Plugin.Sdk.Interfaces;

/// <summary>
/// Текущий контекст оргструктуры терминала.
/// </summary>
public interface IOrgStructureContext
{
    /// <summary>
    /// Exposes the whole snapshot at once, and callers read fields from it.
    /// </summary>
    OrgStructureSnapshot Current { get; }
}
