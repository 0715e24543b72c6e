/*
 * Connects a device component to the cloud terminal service over HTTP and, when broker settings
 * are returned, over a RabbitMQ queue. It then fans incoming tasks and configuration out to
 * subscribers. ConnectAsync sends locally built attributes, stores terminal info, replays
 * in-process tasks and publishes the component config. ConnectWithMqAsync then opens a queue named
 * from the device GUID and component key, and MqMessageHandle pushes queue messages into
 * _taskEvents or _updateConfiguration. SubscribeTaskCreated filters task events by method, claims
 * each task id once and reports expired or failed tasks back through the client. Connection state
 * comes from the channel, the connection and the HTTP-only flag together.
 */
using LazyCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Extensions;
using TerminalService.Sdk.Helpers;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Services
{
    public class TerminalService : ITerminalService
    {
        readonly IAppCache _appCache;
        readonly Serilog.ILogger _logger;
        readonly IFileSystemService _fileSystemService;
        readonly IDeviceService _deviceService;
        readonly ITerminalClient _terminalClient;
        readonly ITerminalServiceConfiguration _configuration;
        /// <summary>
        /// Carries raw task JSON text. As a plain Subject it does not replay, so a subscription
        /// sees only tasks published after it was added.
        /// </summary>
        readonly ISubject<string> _taskEvents;
        /// <summary>
        /// Starts as a BehaviorSubject holding null, so each new subscriber immediately receives
        /// the latest configuration token, or null before any has arrived.
        /// </summary>
        readonly ISubject<JToken> _updateConfiguration;
        readonly ISubject<List<KeyValuePair<string, object>>> _updateConfigurationValue;
        /// <summary>
        /// Used as a concurrent set of task ids already claimed by a SubscribeTaskCreated pipeline.
        /// The byte value is ignored, and entries are never removed.
        /// </summary>
        readonly ConcurrentDictionary<Guid, byte> _handledTasks;
        IConnection _connection;
        IModel _channel;
        AsyncEventingBasicConsumer _consumer;
        /// <summary>
        /// True when the last HTTP connect succeeded while no queue channel was ready. It is
        /// cleared whenever a queue connection is made, attempted, lost or torn down.
        /// </summary>
        bool _isHttpOnlyConnected;
        /// <summary>
        /// Set only while RabbitMqDisconnect runs, so that OnConnectionShutdown ignores the
        /// shutdown that the disconnect itself causes.
        /// </summary>
        bool _isMqDisconnecting;

        public TerminalService(
            IAppCache appCache,
            Serilog.ILogger logger,
            ITerminalServiceConfiguration configuration,
            IFileSystemService fileSystemService,
            IDeviceService deviceService,
            ITerminalClient terminalClient)
        {
            _appCache = appCache;
            _logger = logger;
            _configuration = configuration;
            _fileSystemService = fileSystemService;
            _deviceService = deviceService;
            _terminalClient = terminalClient;
            _taskEvents = new Subject<string>();
            _updateConfiguration = new BehaviorSubject<JToken>(null);
            _updateConfigurationValue = new Subject<List<KeyValuePair<string, object>>>();
            _handledTasks = new ConcurrentDictionary<Guid, byte>();
            
            // Logging subscription. Because the subject replays its value, this also fires once
            // during construction with the initial null.
            _updateConfiguration.Subscribe(x =>
            {
                _logger.Information($"[Debug] Была получена актуальная конфигурация и передана всем подписчикам.");
            });
            
            // Built-in handler that marks every "ping" task Success without a result. It is
            // registered first, so it claims ping task ids before any later subscription for the
            // same method.
            SubscribeTaskCreated<object>("ping", async task =>
            {
                await _terminalClient.TryUpdateTaskAsync(task.Id, TerminalTaskStatus.Success);
            });
        }

        public ITerminalClient Client => _terminalClient;

        public bool IsConnected => IsMqChannelReady() || _isHttpOnlyConnected;

        public bool IsMqConnectionOpen => IsMqChannelReady();

        public void Disconnect()
        {
            _logger.Information("[TerminalService] Cloud disconnect requested");
            // The queue is torn down first, with its shutdown event suppressed. Then the HTTP flag
            // is reset and the client's connect cache for this device GUID and component key is
            // cleared.
            RabbitMqDisconnect();
            _isHttpOnlyConnected = false;
            _terminalClient.ClearConnectCache(_configuration.DeviceGuid, _configuration.ComponentKey);
        }

        /// <summary>
        /// Ready means a non-null, open channel whose connection is either null or open. A channel
        /// that is non-null but closed counts as not ready, and ConnectWithMqAsync then forces a
        /// reconnect.
        /// </summary>
        bool IsMqChannelReady() => _channel != null && _channel.IsOpen && (_connection == null || _connection.IsOpen);

        public async Task<TerminalTask<TPayload>> GetTaskAsync<TPayload>(Guid taskId, CancellationToken cancellationToken = default)
            where TPayload : class
        {
            return await _terminalClient.GetTaskAsync<TPayload>(taskId, cancellationToken);
        }

        public async Task<List<TerminalAttribute>> GetAttributesAsync(CancellationToken cancellationToken = default)
        {
            // A thrown exception and a null terminal both give null. Exceptions are logged at
            // Debug level only.
            try
            {
                var terminal = await _terminalClient.GetTerminalAsync(cancellationToken);
                if (terminal != null)
                {
                    return terminal.Attributes;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug(ex, "Не удалось получить атрибуты терминала из за ошибки");
            }

            return null;
        }

        public async Task<Guid[]> BulkCreateTaskAsync(
            string componentKey, 
            TerminalFilter terminalFilters, 
            List<TerminalTaskBody<object>> tasks, 
            bool? includeOfflineComponent = false,
            CancellationToken cancellationToken = default)
        {
            var body = new TerminalBulkTaskBody
            {
                Filters = terminalFilters,
                Tasks = tasks
            };

            var result = await _terminalClient.CreateBulkTaskAsync(componentKey, body, includeOfflineComponent, cancellationToken);

            // Null when the client returns no result.
            return result?.TerminalIds;
        }

        public async Task<TerminalTask<TPayload>> CreateTaskAsync<TPayload>(
            Guid terminalId,
            string componentKey,
            string method,
            TPayload payload,
            bool sync = false,
            WebhookSettings webhookSettings = null,
            int relative_expiration = 100,
            CancellationToken cancellationToken = default)
            where TPayload : class
        {
            var task = new TerminalTaskBody<TPayload>
            {
                Method = method,
                Payload = payload,
                WebhookSettings = webhookSettings,
                RelativeExpiration = relative_expiration
            };

            // The expiration checks in this class read RelativeExpiration as seconds added to
            // CreatedAt; the default here is 100.
            return await _terminalClient.CreateTaskAsync(terminalId, componentKey, task, sync, cancellationToken);
        }

        public async Task<List<TerminalTask<TPayload>>> GetLastReceivedTasksAsync<TPayload>(int taskCount, string searchStr, CancellationToken cancellationToken = default)
            where TPayload : class
        {
            return await _terminalClient.GetLastReceivedTasksAsync<TPayload>(taskCount, searchStr, cancellationToken);
        }

        public async Task TaskCompleteAsync<TResult>(
            Guid taskId,
            TerminalTaskStatus terminalTaskStatus,
            TResult result,
            string filePath = null,
            CancellationToken cancellationToken = default) 
            where TResult : class
        {
            // Sends the final status with the result object and an optional file path. This class
            // also uses it to report expired and failed tasks.
            await _terminalClient.TryUpdateTaskAsync(taskId, terminalTaskStatus, result, filePath, cancellationToken);
        }

        public async Task<ConnectDTO> ConnectAsync(CancellationToken cancellationToken = default, bool forced = false)
        {
            // The call without arguments binds to the private overload, which builds attributes
            // from configuration and device data. C# prefers a candidate that needs no default
            // arguments over the public overload with its optional token.
            var response = await _terminalClient.ConnectAsync(await GetAttributesAsync(), cancellationToken, forced);
            TerminalInfoHelper.SetTerminalInfo(_appCache, response, _logger);
            // In-process tasks from the response go through the normal task pipeline. Ids already
            // claimed there are filtered out, so a reconnect does not run them twice.
            RunInProcessTasks(response);

            if (!string.IsNullOrWhiteSpace(response?.Config?.Key))
            {
                // Published only when the config key is not blank. The token wraps the whole
                // ComponentConfig, so subscribers read its "data" property.
                _updateConfiguration.OnNext(JToken.FromObject(response.Config));
            }

            // Example: a response with no ready channel gives true. A null response, or a channel
            // that is already open, gives false.
            _isHttpOnlyConnected = response != null && !IsMqChannelReady();
            return response;
        }

        public async Task ConnectWithMqAsync(CancellationToken cancellationToken = default)
        {
            // The queue name is built from the device GUID, so without a GUID no queue is opened.
            if (_configuration.DeviceGuid == Guid.Empty)
            {
                _logger.Warning("[TerminalService] ConnectWithMq skipped: device context GUID is not available");
                return;
            }

            // Already connected: the method only clears the HTTP-only flag.
            if (IsMqChannelReady())
            {
                _isHttpOnlyConnected = false;
                _logger.Debug("[TerminalService] RabbitMQ already connected: queue {QueueName}", $"{_configuration.DeviceGuid}-{_configuration.ComponentKey}");
                return;
            }

            ConnectDTO response = null;
            // A channel that is non-null here is not ready, so it is torn down and the connect
            // call is forced.
            if (_channel != null)
            {
                RabbitMqDisconnect();
                response = await ConnectAsync(cancellationToken, forced: true);
            }
            else
            {
                response = await ConnectAsync(cancellationToken);
            }

            // Without broker settings no queue is opened. The HTTP-only flag is cleared even
            // though ConnectAsync may just have set it.
            if (response?.RabbitMqConfig == null)
            {
                _isHttpOnlyConnected = false;
                _logger.Warning("[TerminalService] ConnectWithMq failed: connect response has no RabbitMQ config");
                return;
            }

            RabbitMqConnect(response.RabbitMqConfig);
            // Cleared whether or not RabbitMqConnect succeeded; its failure path clears the flag
            // too.
            _isHttpOnlyConnected = false;
        }

        void RabbitMqConnect(RabbitMqConfig config)
        {
            try
            {
                // Example: device GUID g with component key "printer" gives the queue "g-printer".
                // The log in ConnectWithMqAsync uses the same format.
                var queueName = $"{_configuration.DeviceGuid}-{_configuration.ComponentKey}";
                
                // DispatchConsumersAsync is required by the AsyncEventingBasicConsumer used below.
                // With automatic recovery, the client retries the network connection every 2
                // seconds.
                var factory = new ConnectionFactory()
                {
                    HostName = config.Host,
                    Port = config.Port,
                    UserName = config.User,
                    Password = config.Password,
                    VirtualHost = config.Vhost,
                    DispatchConsumersAsync = true,
                    AutomaticRecoveryEnabled = true,
                    NetworkRecoveryInterval = TimeSpan.FromSeconds(2)
                };

                _logger.Information($"[RabbitMQ] Подключение к {config.Host}:{config.Port} \n  vhost='{config.Vhost}' \n  user='{config.User}'");

                _connection = factory.CreateConnection();
                // Hooked before the channel is created, so an unexpected shutdown clears the
                // HTTP-only flag.
                _connection.ConnectionShutdown += OnConnectionShutdown;
                _channel = _connection.CreateModel();
                
                // The queue is durable, not exclusive, and deleted once its last consumer is gone.
                // If the broker rejects the declaration, the catch below tears everything down.
                _channel.QueueDeclare(queue: queueName, durable: true, exclusive: false, autoDelete: true, arguments: null);
                _consumer = new AsyncEventingBasicConsumer(_channel);
                _consumer.Received += MqConsumerOnReceived;
                // With autoAck true the broker counts each message as delivered on receipt, so a
                // message whose handling fails is not redelivered.
                _channel.BasicConsume(queue: queueName, autoAck: true, consumer: _consumer);
                _isHttpOnlyConnected = false;
                
                _logger.Information($"[RabbitMQ] Успешное подключение к очереди '{queueName}'");
            }
            catch (Exception ex)
            {
                _isHttpOnlyConnected = false;
                _logger.Error($"[RabbitMQ] Ошибка подключения: {ex.Message}");
                // Releases whatever part of the connection, channel or consumer was created before
                // the failure.
                RabbitMqDisconnect();
            }
        }

        async Task MqConsumerOnReceived(object model, BasicDeliverEventArgs ea)
        {
            // The body is copied out because its memory is only valid during the event callback.
            var body = ea.Body.ToArray();
            string message = Encoding.UTF8.GetString(body);

            await MqMessageHandle(message);
        }

        async Task MqMessageHandle(string message)
        {
            try
            {
                // Expects an object with a string "method" and a "data" payload. Other methods are
                // ignored.
                var json = JObject.Parse(message);

                var method = (string) json["method"];

                if (method == MqMessageMethod.CreateTask.GetValue())
                {
                    var task = JsonConvert.DeserializeObject<TerminalTask>(json["data"].ToString());

                    // Expiry is CreatedAt plus RelativeExpiration seconds. Example: a task created
                    // at 10:00:00 with 100 expires at 10:01:40, so processing it at 10:02:00
                    // reports Failed instead of publishing it. A null task makes the lifted
                    // comparison false, so the data is still published and then dropped by the
                    // null check in SubscribeTaskCreated.
                    if (task?.CreatedAt.AddSeconds(task.RelativeExpiration) < DateTimeOffset.UtcNow)
                    {
                        await TaskCompleteAsync(task.Id, TerminalTaskStatus.Failed,
                            new
                            {
                                message =
                                    $"Task received by handler expired. Expiration time: {task?.CreatedAt.AddSeconds(task.RelativeExpiration)}, processing time: {DateTimeOffset.UtcNow}."
                            });
                    }
                    else
                    {
                        // Republished as JSON text, so each subscription can deserialize it to its
                        // own payload type.
                        _taskEvents.OnNext(JsonConvert.SerializeObject(json["data"]));
                    }
                }
                else if (method == MqMessageMethod.UpdateConfig.GetValue())
                {
                    // The pushed token is the data object itself. Configuration subscribers then
                    // read that object's own "data" property.
                    _updateConfiguration.OnNext(json["data"]);
                }
            }
            catch (Exception ex)
            {
                // Parse and completion errors are logged and swallowed, so the consumer keeps
                // receiving.
                _logger?.Error(ex, "[{Service}] {ExceptionMessage}", nameof(TerminalService), ex.Message);
            }
        }

        void RabbitMqDisconnect()
        {
            // Nothing to release, so the method returns without logging.
            if (_channel is null && _connection is null && _consumer is null)
            {
                return;
            }

            _logger.Information("[RabbitMQ] Отключение...");
            // Set before closing, so the shutdown event that Close raises is ignored.
            _isMqDisconnecting = true;
            try
            {
                if (_consumer != null)
                {
                    _consumer.Received -= MqConsumerOnReceived;
                    _consumer = null;
                }

                if (_connection != null)
                {
                    _connection.ConnectionShutdown -= OnConnectionShutdown;
                }

                // The channel is closed before its connection. Nulling the fields makes
                // IsMqChannelReady report false afterwards.
                _channel?.Close();
                _channel?.Dispose();
                _channel = null;
                _connection?.Close();
                _connection?.Dispose();
                _connection = null;
                _logger.Information("[RabbitMQ] Отключение выполнено.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"[RabbitMQ] Ошибка при отключении: {ex.Message}");
            }
            finally
            {
                // Reset even after an error, so later unexpected shutdowns are handled again.
                _isMqDisconnecting = false;
            }
        }

        void OnConnectionShutdown(object sender, ShutdownEventArgs e)
        {
            if (_isMqDisconnecting)
            {
                return;
            }

            _logger.Information($"[RabbitMQ] Подключение завершено: {e.ReplyText}");
            // Only the HTTP-only flag changes. The channel field stays set, and IsMqChannelReady
            // depends on IsOpen while automatic recovery may reopen the connection.
            _isHttpOnlyConnected = false;
        }

        public void SubscribeUpdateConfiguration<TConfig>(Action<TConfig> update) where TConfig : class
        {
            // Each call adds a separate subscription. The latest value is replayed at once, so a
            // handler registered after configuration arrived still receives it.
            _updateConfiguration.Subscribe(conf =>
            {
                try
                {
                    // Reads the "data" property of the pushed token. The initial null, or a token
                    // without data, is skipped.
                    var data = conf?["data"]?.ToString();
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        return;
                    }

                    var config = JsonConvert.DeserializeObject<TConfig>(data);
                    update(config);
                }
                catch (Exception ex) 
                {
                    // Errors from deserialization or from the handler are logged at Information
                    // level, and the subscription stays alive.
                    _logger?.Information(ex, "[{Service}] Get new configuration is failed: {ExMessage}", nameof(TerminalService), ex.Message);
                }
            });
        }

        public void SubscribeUpdateConfiguration<TConfig>(Func<TConfig> getConfiguration, Action<TConfig> update) where TConfig : class
        {
            _updateConfiguration.Subscribe(async conf =>
            {
                try
                {
                    var data = conf?["data"]?.ToString();
                    if (string.IsNullOrWhiteSpace(data))
                    {
                        return;
                    }

                    // Deserialized before the current config is fetched, so malformed data fails
                    // without calling getConfiguration.
                    var configValue = JsonConvert.DeserializeObject<TConfig>(data);
                    var config = getConfiguration();
                    if (config is null)
                    {
                        return;
                    }

                    // An empty object, ignoring spaces (for example "{ }"), causes the local
                    // configuration to be uploaded first. The received values are still applied
                    // and passed to update afterwards.
                    if (data.Replace(" ", string.Empty) == "{}")
                    {
                        await UpdateConfigAsync(config);
                    }

                    // The callback receives the result of applying the received values onto the
                    // current configuration.
                    update(config.ApplyDiffValue(configValue));
                }
                catch (Exception ex)
                {
                    _logger?.Information(ex, "[{Service}] Get new configuration is failed: {ExMessage}", nameof(TerminalService), ex.Message);
                }
            });
        }

        public void SubscribeUpdateConfigurationValue<TConfig>(Func<TConfig> getConfiguration, Action<TConfig> newConfigurationCallback) where TConfig : class
        {
            try
            {
                // Each value list is applied onto the configuration returned at that moment. A
                // null configuration skips the callback.
                _updateConfigurationValue.Subscribe(confValue =>
                {
                    var config = getConfiguration();
                    if (config is null)
                    {
                        return;
                    }

                    newConfigurationCallback(config.ApplyDiffValue(confValue));
                });
            } 
            catch (Exception ex)
            {
                _logger?.Information(ex, "[{Service}] Update configuration plugin is failed: {ExMessage}", nameof(TerminalService), ex.Message);
            }
        }

        public async Task UpdateConfigAsync<TConfig>(TConfig config, CancellationToken cancellationToken = default) 
            where TConfig : class
        {
            await _terminalClient.UpdateConfigAsync(config, cancellationToken);
        }

        public void SubscribeTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler)
            where TPayload : class
        {
            // Every subscription deserializes each task event on its own. The Where clause claims
            // the task id only after the null and method checks pass. So for a given method the
            // earliest subscription takes each id, and repeated ids are skipped.
            _taskEvents
                .AsObservable()
                .Select(text => new{ Text = text, Task = JsonConvert.DeserializeObject<TerminalTask>(text)})
                .Where(x =>  
                    x.Task != null && 
                    x.Task.Method == methodName && _handledTasks.TryAdd(x.Task.Id, 0))
                .Subscribe(async x =>
                {
                    var taskId = x.Task.Id;
                    try
                    {
                        // Deserialized a second time, with this subscription's payload type.
                        var task = JsonConvert.DeserializeObject<TerminalTask<TPayload>>(x.Text);
                        var expiration = task.CreatedAt.AddSeconds(task.RelativeExpiration);
                        var dateNow = DateTimeOffset.UtcNow;
                        if (expiration < dateNow)
                        {
                            // Same expiry rule as MqMessageHandle. It is checked again here
                            // because replayed in-process tasks never pass through the queue
                            // check.
                            await TaskCompleteAsync(taskId, TerminalTaskStatus.Failed,
                                new 
                                {
                                    message = $"Task received by handler expired. Expiration time: {expiration}, processing time: {dateNow}."
                                }).ConfigureAwait(false);
                        }
                        else
                        {
                            _logger.Information("[TerminalService] Task received. Expiration time: {ExpirationDate}, processing time: {DateNow}. Data: {@Task}", expiration, dateNow, task);
                            // The handler is synchronous. Any exception it throws reaches the
                            // catch below and marks the task Failed.
                            handler(task);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "[TerminalService] {ErrorMessage}", ex.Message);
                        // The exception object itself is sent as the result. The id stays claimed,
                        // so this service does not retry the task.
                        await TaskCompleteAsync(taskId, TerminalTaskStatus.Failed, ex).ConfigureAwait(false);
                    }
                });
        }

        public async Task UpdateAttributesAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default)
        {
            await _terminalClient.UpdateAttributesAsync(attributes, cancellationToken);
        }

        async Task<List<KeyValuePair<string, string>>> GetAttributesAsync()
        {
            // Built in this order: device information and MAC address when default attributes are
            // enabled, then the device GUID, then the configured attributes.
            var result = new List<KeyValuePair<string, string>>();
            try
            {
                if (_configuration == null)
                {
                    _logger.Information("Отсутствует конфигурация сервиса терминалов.");
                    return result;
                }

                if (_configuration.UseDefaultAttributes)
                {
                    result = _deviceService.GetAllDeviceInformation().ToKeyValuePairs();
                    result.TryAdd("Device.MacAddress", _deviceService.TryGetMacAddress());
                }

                result.TryAdd("Device.DeviceGuid", _configuration.DeviceGuid.ToString());

                if (_configuration.Attributes == null)
                {
                    _logger.Information("Список атрибутов из конфигурации пуст.");
                    return result;
                }

                foreach (var attribute in _configuration.Attributes)
                {
                    // Values are converted with ToString; a null value becomes a null string.
                    result.TryAdd(attribute.Key, attribute.Value?.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the attributes collected so far are returned, so the
                // connect call still goes ahead.
                _logger.Error(ex, ex.Message);
            }

            return result;
        }

        void RunInProcessTasks(ConnectDTO connectDTO)
        {
            // Only InProcess tasks are replayed. A null response, a null task list or null entries
            // contribute nothing.
            var taskEvents = connectDTO?.Tasks?.Where(item => item?.Status == TerminalTaskStatus.InProcess)
                ?? Enumerable.Empty<TerminalTask>();
            foreach (var task in taskEvents)
            {
                // Each task passes through the same subscription filters as queue tasks, so ids
                // that are already claimed are skipped.
                _taskEvents.OnNext(JsonConvert.SerializeObject(task));
            }
        }
    }
}
