/*
 * Task states reported to the cloud; the StringEnumConverter writes each one as its EnumMember
 * text, for example "in_process".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TerminalService.Sdk.Enums
{
    /// <summary>
    /// Статус задачи терминала
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TerminalTaskStatus
    {
        [EnumMember(Value = "success")]
        Success,

        [EnumMember(Value = "failed")]
        Failed,

        [EnumMember(Value = "in_process")]
        InProcess
    }
}
