using System;

namespace Plugin.Sdk.Attributes;

/// <summary>
/// Класс, помеченный атрибутом, создаётся контейнером сразу при старте плагина.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class PrecreationAttribute : Attribute
{
}
