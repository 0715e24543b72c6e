using System.Runtime.Serialization;

namespace TerminalService.Sdk.Enums
{
    /// <summary>
    /// Значение поля "method" сообщения из очереди RabbitMQ
    /// </summary>
    public enum MqMessageMethod
    {
        /// <summary>
        /// These EnumMember values are the strings in "method". Keep them unchanged when renaming
        /// members.
        /// </summary>
        [EnumMember(Value = "create_task")]
        CreateTask,

        [EnumMember(Value = "update_config")]
        UpdateConfig
    }
}
