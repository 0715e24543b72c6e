/*
 * Connect response mapped from JSON: terminal id and number, broker settings, component
 * configuration and tasks. Tasks stays an empty array when the JSON omits it.
 */
using Newtonsoft.Json;
using System;

namespace TerminalService.Sdk.Models.Terminals
{
    public class ConnectDTO
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("number")]
        public int Number { get; set; }

        [JsonProperty("rabbit_mq_config")]
        public RabbitMqConfig RabbitMqConfig { get; set; }

        [JsonProperty("config")]
        public ComponentConfig Config { get; set; }

        [JsonProperty("tasks")]
        public TerminalTask[] Tasks { get; set; } = Array.Empty<TerminalTask>();
    }
}
