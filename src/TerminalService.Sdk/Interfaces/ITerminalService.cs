/*
 * Contract of the terminal's link to the cloud. It pairs HTTP calls, reachable directly through
 * Client, with a queue connection that has its own state flag. Callers can connect with or without
 * the queue, disconnect, and manage tasks, attributes and configuration. They can also register
 * callbacks for configuration updates and for created tasks of a given method name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TerminalService.Sdk.Enums;
using TerminalService.Sdk.Models.Terminals;

namespace TerminalService.Sdk.Interfaces
{
    /// <summary>
    /// Сервис связи терминала с облаком (HTTP и RabbitMQ)
    /// </summary>
    public interface ITerminalService
    {
        ITerminalClient Client { get; }

        /// <summary>
        /// Kept separate from IsMqConnectionOpen, which reports only the queue connection.
        /// </summary>
        bool IsConnected { get; }

        bool IsMqConnectionOpen { get; }

        void Disconnect();

        Task<TerminalTask<TPayload>> GetTaskAsync<TPayload>(Guid taskId, CancellationToken cancellationToken = default)
            where TPayload : class;

        Task<List<TerminalAttribute>> GetAttributesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns bare task ids as Guid[], unlike ITerminalClient.CreateBulkTaskAsync, and every
        /// task in the list carries an object payload.
        /// </summary>
        Task<Guid[]> BulkCreateTaskAsync(
            string componentKey,
            TerminalFilter terminalFilters,
            List<TerminalTaskBody<object>> tasks,
            bool? includeOfflineComponent = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the method and payload separately instead of a TerminalTaskBody, with optional
        /// webhook settings and a relative_expiration that defaults to 100.
        /// </summary>
        Task<TerminalTask<TPayload>> CreateTaskAsync<TPayload>(
            Guid terminalId,
            string componentKey,
            string method,
            TPayload payload,
            bool sync = false,
            WebhookSettings webhookSettings = null,
            int relative_expiration = 100,
            CancellationToken cancellationToken = default)
            where TPayload : class;

        Task<List<TerminalTask<TPayload>>> GetLastReceivedTasksAsync<TPayload>(int taskCount, string searchStr, CancellationToken cancellationToken = default)
            where TPayload : class;

        /// <summary>
        /// Returns a plain Task, unlike ITerminalClient.TryUpdateTaskAsync, and requires the result
        /// to be a class.
        /// </summary>
        Task TaskCompleteAsync<TResult>(
            Guid taskId,
            TerminalTaskStatus terminalTaskStatus,
            TResult result,
            string filePath = null,
            CancellationToken cancellationToken = default)
            where TResult : class;

        /// <summary>
        /// Unlike ITerminalClient.ConnectAsync, takes no attributes from the caller.
        /// </summary>
        Task<ConnectDTO> ConnectAsync(CancellationToken cancellationToken = default, bool forced = false);

        Task ConnectWithMqAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The overloads differ in whether a getter for the current configuration is supplied along
        /// with the callback.
        /// </summary>
        void SubscribeUpdateConfiguration<TConfig>(Action<TConfig> update) where TConfig : class;

        void SubscribeUpdateConfiguration<TConfig>(Func<TConfig> getConfiguration, Action<TConfig> update) where TConfig : class;

        void SubscribeUpdateConfigurationValue<TConfig>(Func<TConfig> getConfiguration, Action<TConfig> newConfigurationCallback) where TConfig : class;

        Task UpdateConfigAsync<TConfig>(TConfig config, CancellationToken cancellationToken = default)
            where TConfig : class;

        /// <summary>
        /// The handler is registered under methodName, and TPayload is the type its tasks' payloads
        /// are read as.
        /// </summary>
        void SubscribeTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler)
            where TPayload : class;

        Task UpdateAttributesAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default);
    }
}
