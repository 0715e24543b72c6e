/*
 * Calls the terminal cloud's REST API at {Server}/api/v1, and every public method goes through
 * SendAsync. SendAsync adds the device Guid and component key headers from the configuration,
 * sends a body as JSON unless it is already HttpContent, and turns a non-success status into a
 * TerminalConnectException. ConnectAsync is the only cached call: its result is kept in the
 * IAppCache under a key built from device Guid and component key. That entry is reused until
 * ClearConnectCache removes it or a forced call replaces it. TryUpdateTaskAsync alone does not
 * throw; it logs the failure and returns false instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Exceptions;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Clients
{
    /// <summary>
    /// HTTP клиент облачного сервиса терминалов. Вызывающий терминал определяется
    /// по Guid устройства и ключу компонента из конфигурации.
    /// </summary>
    public class TerminalClient : ITerminalClient
    {
        /// <summary>
        /// The server identifies the calling terminal from these two headers, and SendAsync sets
        /// both of them on each request.
        /// </summary>
        private const string DeviceGuidHeader = "X-Device-Guid";
        private const string ComponentKeyHeader = "X-Component-Key";
        /// <summary>
        /// Static, so every TerminalClient instance shares this one client, and the one-minute
        /// timeout also covers the file uploads in TryUpdateTaskAsync.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };

        private readonly ITerminalServiceConfiguration _configuration;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        public TerminalClient(ITerminalServiceConfiguration configuration, IAppCache appCache, ILogger logger)
        {
            _configuration = configuration;
            _appCache = appCache;
            _logger = logger;
        }

        /// <summary>
        /// An empty DeviceGuid throws before the cache is read. forced skips only the cache read;
        /// the fresh response still overwrites the entry. The attributes are not part of the cache
        /// key, so a later call with other attributes gets the cached result and sends nothing.
        /// </summary>
        public async Task<ConnectDTO> ConnectAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default, bool forced = false)
        {
            if (_configuration.DeviceGuid == Guid.Empty)
            {
                throw new TerminalConnectException(TerminalConnectException.EmptyDeviceGuidMessage);
            }

            var cacheKey = GetConnectCacheKey(_configuration.DeviceGuid, _configuration.ComponentKey);
            if (!forced && _appCache.TryGetValue(cacheKey, out ConnectDTO cached))
            {
                return cached;
            }

            _logger.Information("[{ServiceName}] Подключение к облаку {Server}, устройство {DeviceGuid}, компонент {ComponentKey}",
                nameof(TerminalClient), _configuration.Server, _configuration.DeviceGuid, _configuration.ComponentKey);

            var response = await SendAsync<ConnectDTO>(HttpMethod.Post, "terminals/connect",
                new ConnectBody { Attributes = attributes }, cancellationToken);
            // Empty MemoryCacheEntryOptions set no expiration here, so the entry stays until
            // ClearConnectCache, a forced connect or eviction by the cache itself.
            _appCache.Add(cacheKey, response, new MemoryCacheEntryOptions());
            return response;
        }

        /// <summary>
        /// Takes the device Guid and key as arguments instead of reading the configuration, so it
        /// can clear any entry; the key must be built the same way, through GetConnectCacheKey.
        /// </summary>
        public void ClearConnectCache(Guid deviceGuid, string componentKey)
        {
            _appCache.Remove(GetConnectCacheKey(deviceGuid, componentKey));
        }

        /// <summary>
        /// The server chooses the terminal from the headers, and an empty response body gives null.
        /// </summary>
        public Task<Terminal> GetTerminalAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<Terminal>(HttpMethod.Get, "terminals/current", null, cancellationToken);
        }

        public Task UpdateAttributesAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default)
        {
            // Each pair becomes a Key/Value object, so the body is a JSON array and duplicate keys
            // are sent as they are; a null list makes Select throw ArgumentNullException.
            var body = attributes.Select(item => new UpdateAttributeRequest { Key = item.Key, Value = item.Value }).ToList();
            // JToken is used only as a sink, so whatever the server sends back is discarded.
            return SendAsync<JToken>(HttpMethod.Put, "terminals/current/attributes", body, cancellationToken);
        }

        public Task UpdateConfigAsync<TConfig>(TConfig config, CancellationToken cancellationToken = default)
            where TConfig : class
        {
            // Wraps the config with this component's key, so the server files it under the calling
            // component.
            var body = new UpdateConfig<TConfig> { Key = _configuration.ComponentKey, Data = config };
            return SendAsync<JToken>(HttpMethod.Put, "terminals/current/config", body, cancellationToken);
        }

        public Task<TerminalTask<TPayload>> GetTaskAsync<TPayload>(Guid taskId, CancellationToken cancellationToken = default)
            where TPayload : class
        {
            return SendAsync<TerminalTask<TPayload>>(HttpMethod.Get, $"tasks/{taskId}", null, cancellationToken);
        }

        public Task<TerminalTask<TPayload>> CreateTaskAsync<TPayload>(Guid terminalId, string componentKey, TerminalTaskBody<TPayload> task, bool sync = false, CancellationToken cancellationToken = default)
            where TPayload : class
        {
            // bool.ToString gives "True" or "False", so ToLower makes them "true" or "false";
            // Uri.EscapeDataString throws on a null componentKey.
            return SendAsync<TerminalTask<TPayload>>(HttpMethod.Post,
                $"terminals/{terminalId}/tasks?component_key={Uri.EscapeDataString(componentKey)}&sync={sync.ToString().ToLower()}",
                task, cancellationToken);
        }

        public Task<TerminalIdsResponse> CreateBulkTaskAsync(string componentKey, TerminalBulkTaskBody body, bool? includeOfflineComponent = false, CancellationToken cancellationToken = default)
        {
            // A null includeOfflineComponent is sent as false.
            return SendAsync<TerminalIdsResponse>(HttpMethod.Post,
                $"tasks/bulk?component_key={Uri.EscapeDataString(componentKey)}&include_offline_component={(includeOfflineComponent ?? false).ToString().ToLower()}",
                body, cancellationToken);
        }

        public Task<List<TerminalTask<TPayload>>> GetLastReceivedTasksAsync<TPayload>(int taskCount, string searchStr, CancellationToken cancellationToken = default)
            where TPayload : class
        {
            // A null searchStr is sent as an empty search parameter, and taskCount is passed on
            // unchecked.
            return SendAsync<List<TerminalTask<TPayload>>>(HttpMethod.Get,
                $"terminals/current/tasks?count={taskCount}&search={Uri.EscapeDataString(searchStr ?? string.Empty)}",
                null, cancellationToken);
        }

        /// <summary>
        /// Catches every exception, including cancellation, a missing file and server errors, and
        /// reports each of them only through the log and a false result.
        /// </summary>
        public async Task<bool> TryUpdateTaskAsync(Guid taskId, TerminalTaskStatus status, object? result = null, string? filePath = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // The StringEnumConverter on TerminalTaskStatus writes the EnumMember text, so
                // InProcess becomes "in_process", and a null result is written as JSON null.
                var body = new JObject
                {
                    ["status"] = JToken.FromObject(status),
                    ["result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result)
                };

                HttpContent content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                // With a file, the JSON goes as the "task" part and the file bytes as the "file"
                // part, under the file's own name. The whole file is read into memory first.
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    content = new MultipartFormDataContent
                    {
                        { content, "task" },
                        { new ByteArrayContent(File.ReadAllBytes(filePath)), "file", Path.GetFileName(filePath) }
                    };
                }

                // Passing HttpContent makes SendAsync send it as is instead of serialising it
                // again.
                await SendAsync<JToken>(HttpMethod.Put, $"tasks/{taskId}", content, cancellationToken);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, "[{ServiceName}] Не удалось обновить задачу {TaskId}: {ErrorMessage}", nameof(TerminalClient), taskId, e.Message);
                return false;
            }
        }

        private static string GetConnectCacheKey(Guid deviceGuid, string componentKey) => $"terminal-connect-{deviceGuid}-{componentKey}";

        /// <summary>
        /// Trims trailing slashes from Server before adding the path, so a Server of "srv/" and a
        /// path of "tasks/1" give "srv/api/v1/tasks/1".
        /// </summary>
        private async Task<TResponse> SendAsync<TResponse>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(method, $"{_configuration.Server.TrimEnd('/')}/api/v1/{path}");
            request.Headers.Add(DeviceGuidHeader, _configuration.DeviceGuid.ToString());
            request.Headers.Add(ComponentKeyHeader, _configuration.ComponentKey);
            if (body != null)
            {
                request.Content = body as HttpContent
                    ?? new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // With ConfigureAwait(false), the continuations do not need to return to the caller's
            // synchronization context.
            using var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so that an error response's text can go
            // into the exception.
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                // Builds a message such as "404 Not found: a; b" from the status code, the error
                // title or reason phrase, and the error messages. A body that is not JSON gives
                // the reason phrase and nothing after the colon.
                var error = TryGetError(text);
                throw new TerminalConnectException(
                    $"{(int)response.StatusCode} {error?.Title ?? response.ReasonPhrase}: {string.Join("; ", error?.Errors?.Message ?? new List<string>())}");
            }

            // A blank body yields default, which is null for the reference types used here.
            return string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<TResponse>(text);
        }

        /// <summary>
        /// Only JsonException is caught, so JSON of another shape can still deserialise into an
        /// object with empty fields.
        /// </summary>
        private static TerminalErrorResponse TryGetError(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<TerminalErrorResponse>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
