/*
 * Reflection helpers that return the Win32Value attribute's text for a property or a type, falling
 * back to its declared name.
 */
#region using

using System;
using System.Reflection;
using TerminalService.Sdk.Attributes;

#endregion

namespace TerminalService.Sdk.Extensions;

internal static class AttributeExtension
{
    public static string GetAttrValueOrName(this PropertyInfo property)
    {
        return property
            .GetCustomAttribute(typeof(Win32ValueAttribute)) is Win32ValueAttribute attribute
            ? attribute.Value
            : property.Name;
    }

    public static string GetAttrValueOrName(this Type type)
    {
        // A null type yields an empty string rather than throwing; the property overload has no
        // such guard.
        if (type == null)
            return string.Empty;

        return type.GetCustomAttribute(typeof(Win32ValueAttribute)) is Win32ValueAttribute attribute
            ? attribute.Value
            : type.Name;
    }
}
