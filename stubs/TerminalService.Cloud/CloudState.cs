// Stand-in for the cloud terminal service: its in-memory store of terminals, configs, attributes and tasks,
// and the RabbitMQ publisher that pushes {"method": ..., "data": ...} to a terminal's queue {deviceGuid}-{componentKey}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using RabbitMQ.Client;

namespace TerminalService.Cloud
{
    public class TerminalRecord
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid DeviceGuid { get; init; }
        public int Number { get; init; }
        public HashSet<string> Components { get; } = new HashSet<string>();
        public Dictionary<string, (string Value, DateTimeOffset UpdatedAt)> Attributes { get; } = new Dictionary<string, (string, DateTimeOffset)>();
        public Dictionary<string, (JsonNode Data, DateTimeOffset UpdatedAt)> Configs { get; } = new Dictionary<string, (JsonNode, DateTimeOffset)>();

        public string QueueName(string componentKey) => $"{DeviceGuid}-{componentKey}";
    }

    public class TaskRecord
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid TerminalId { get; init; }
        public string ComponentKey { get; init; }
        public string Method { get; init; }
        public JsonNode Payload { get; init; }
        public int RelativeExpiration { get; init; }
        public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
        public string Status { get; set; } = CloudState.InProcess;
        public JsonNode Result { get; set; }
        public string FileName { get; set; }
        public byte[] File { get; set; }
    }

    public class CloudState
    {
        public const string InProcess = "in_process";

        private readonly object _lock = new object();
        private readonly List<TerminalRecord> _terminals = new List<TerminalRecord>();
        private readonly List<TaskRecord> _tasks = new List<TaskRecord>();
        private readonly string _rabbitHost;
        private IConnection _connection;
        private IModel _channel;

        public CloudState(string rabbitHost)
        {
            _rabbitHost = rabbitHost;
        }

        public JsonObject RabbitMqConfig() => new JsonObject
        {
            ["host"] = _rabbitHost, ["port"] = 5672, ["user"] = "guest", ["password"] = "guest", ["vhost"] = "/"
        };

        public TerminalRecord Connect(Guid deviceGuid, string componentKey, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            lock (_lock)
            {
                var terminal = FindByDevice(deviceGuid);
                if (terminal == null)
                {
                    terminal = new TerminalRecord { DeviceGuid = deviceGuid, Number = _terminals.Count + 1 };
                    _terminals.Add(terminal);
                }

                terminal.Components.Add(componentKey);
                SetAttributes(terminal, attributes);
                return terminal;
            }
        }

        public TerminalRecord FindByDevice(Guid deviceGuid)
        {
            lock (_lock)
            {
                return _terminals.FirstOrDefault(item => item.DeviceGuid == deviceGuid);
            }
        }

        public TerminalRecord FindById(Guid id)
        {
            lock (_lock)
            {
                return _terminals.FirstOrDefault(item => item.Id == id);
            }
        }

        public void SetAttributes(TerminalRecord terminal, IEnumerable<KeyValuePair<string, string>> attributes)
        {
            lock (_lock)
            {
                foreach (var attribute in attributes)
                {
                    terminal.Attributes[attribute.Key] = (attribute.Value, DateTimeOffset.UtcNow);
                }
            }
        }

        public JsonObject SetConfig(TerminalRecord terminal, string componentKey, JsonNode data)
        {
            JsonObject config;
            lock (_lock)
            {
                terminal.Configs[componentKey] = (data?.DeepClone(), DateTimeOffset.UtcNow);
                config = ConfigJson(terminal, componentKey);
            }

            Publish(terminal.QueueName(componentKey), "update_config", config.DeepClone());
            return config;
        }

        public JsonObject ConfigJson(TerminalRecord terminal, string componentKey)
        {
            lock (_lock)
            {
                if (!terminal.Configs.TryGetValue(componentKey, out var config))
                {
                    return null;
                }

                return new JsonObject
                {
                    ["terminal_id"] = terminal.Id, ["key"] = componentKey,
                    ["data"] = config.Data?.DeepClone(), ["updated_at"] = config.UpdatedAt
                };
            }
        }

        public TaskRecord CreateTask(TerminalRecord terminal, string componentKey, JsonNode body)
        {
            var task = new TaskRecord
            {
                TerminalId = terminal.Id,
                ComponentKey = componentKey,
                Method = (string)body?["method"] ?? string.Empty,
                Payload = body?["payload"]?.DeepClone(),
                RelativeExpiration = (int?)body?["relative_expiration"] ?? 3600
            };

            lock (_lock)
            {
                _tasks.Add(task);
            }

            Publish(terminal.QueueName(componentKey), "create_task", TaskJson(task));
            return task;
        }

        public TaskRecord FindTask(Guid id)
        {
            lock (_lock)
            {
                return _tasks.FirstOrDefault(item => item.Id == id);
            }
        }

        public void UpdateTask(TaskRecord task, string status, JsonNode result, string fileName, byte[] file)
        {
            lock (_lock)
            {
                task.Status = status;
                task.Result = result?.DeepClone();
                task.FileName = fileName ?? task.FileName;
                task.File = file ?? task.File;
            }
        }

        public List<TaskRecord> TasksOf(TerminalRecord terminal, string componentKey)
        {
            lock (_lock)
            {
                return _tasks.Where(item => item.TerminalId == terminal.Id && (componentKey == null || item.ComponentKey == componentKey))
                    .OrderByDescending(item => item.CreatedAt)
                    .ToList();
            }
        }

        /// <summary>Терминалы с компонентом, у которых совпадают все атрибуты фильтра; без includeOffline — только с живой очередью.</summary>
        public List<TerminalRecord> Filter(Dictionary<string, string> filters, string componentKey, bool includeOffline)
        {
            List<TerminalRecord> matched;
            lock (_lock)
            {
                matched = _terminals.Where(terminal => terminal.Components.Contains(componentKey) &&
                        filters.All(filter => terminal.Attributes.TryGetValue(filter.Key, out var value) && value.Value == filter.Value))
                    .ToList();
            }

            return includeOffline ? matched : matched.Where(terminal => IsOnline(terminal.QueueName(componentKey))).ToList();
        }

        public JsonObject TaskJson(TaskRecord task)
        {
            lock (_lock)
            {
                return new JsonObject
                {
                    ["id"] = task.Id, ["method"] = task.Method, ["payload"] = task.Payload?.DeepClone(),
                    ["result"] = task.Result?.DeepClone(), ["status"] = task.Status,
                    ["created_at"] = task.CreatedAt, ["relative_expiration"] = task.RelativeExpiration
                };
            }
        }

        private bool IsOnline(string queueName)
        {
            try
            {
                using var channel = GetConnection().CreateModel();
                return channel.QueueDeclarePassive(queueName).ConsumerCount > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Publish(string queueName, string method, JsonNode data)
        {
            var message = new JsonObject { ["method"] = method, ["data"] = data };
            lock (_lock)
            {
                if (_channel == null || !_channel.IsOpen)
                {
                    _channel = GetConnection().CreateModel();
                }

                _channel.BasicPublish(string.Empty, queueName, null, Encoding.UTF8.GetBytes(message.ToJsonString()));
            }
        }

        private IConnection GetConnection()
        {
            lock (_lock)
            {
                if (_connection == null || !_connection.IsOpen)
                {
                    _connection = new ConnectionFactory { HostName = _rabbitHost, UserName = "guest", Password = "guest" }.CreateConnection();
                }

                return _connection;
            }
        }
    }
}
