/*
 * Attribute supplying a replacement name that the reflection helpers use instead of a type's or
 * property's own name.
 */
using System;

namespace TerminalService.Sdk.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
public class Win32ValueAttribute : Attribute
{
    public string Value { get; set; }

    public Win32ValueAttribute(string value)
    {
        Value = value;
    }
}
