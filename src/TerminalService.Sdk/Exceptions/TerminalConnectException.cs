/*
 * Exception for a failed terminal connection, carrying a message and optionally the underlying
 * cause, plus a fixed message text for an unset device GUID.
 */
using System;

namespace TerminalService.Sdk.Exceptions;

[Serializable]
public class TerminalConnectException : Exception
{
    /// <summary>Вызывается, когда device GUID не задан или пустой.</summary>
    public const string EmptyDeviceGuidMessage =
        "Не удалось подключиться: идентификатор терминала не задан (пустой GUID). Укажите непустой DeviceGuid в конфигурации SDK или переопределите его до вызова Connect.";

    public TerminalConnectException(string message) : base(message)
    {
    }

    public TerminalConnectException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
