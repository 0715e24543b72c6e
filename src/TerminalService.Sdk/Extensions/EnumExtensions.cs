/*
 * Reads the EnumMember text of an enum value by finding the member whose name equals the value's
 * string form; a missing member or attribute yields an empty string.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace TerminalService.Sdk.Extensions;

public static class EnumExtensions
{
    public static string GetValue<T>(this T value) where T : Enum
    {
        return typeof(T)
                .GetTypeInfo()
                .DeclaredMembers.SingleOrDefault(x => x.Name == value.ToString())
                ?.GetCustomAttribute<EnumMemberAttribute>(false)
                ?.Value
            ?? string.Empty;
    }
}
