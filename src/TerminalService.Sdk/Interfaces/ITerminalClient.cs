/*
 * Contract of the HTTP client for the terminal cloud. It connects the calling terminal, reads it
 * and updates its attributes and configuration, and reads, creates and updates tasks, both for
 * single terminals and in bulk. TerminalClient implements it.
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
    /// HTTP клиент облачного сервиса терминалов
    /// </summary>
    public interface ITerminalClient
    {
        /// <summary>
        /// In TerminalClient the result is cached per device Guid and component key, and forced
        /// sends the request again.
        /// </summary>
        Task<ConnectDTO> ConnectAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default, bool forced = false);

        /// <summary>
        /// Removes the cached connect result for the given device and component.
        /// </summary>
        void ClearConnectCache(Guid deviceGuid, string componentKey);

        Task<Terminal> GetTerminalAsync(CancellationToken cancellationToken = default);

        Task UpdateAttributesAsync(List<KeyValuePair<string, string>> attributes, CancellationToken cancellationToken = default);

        Task UpdateConfigAsync<TConfig>(TConfig config, CancellationToken cancellationToken = default)
            where TConfig : class;

        Task<TerminalTask<TPayload>> GetTaskAsync<TPayload>(Guid taskId, CancellationToken cancellationToken = default)
            where TPayload : class;

        /// <summary>
        /// sync and componentKey go to the server in the query string, and terminalId is part of
        /// the path.
        /// </summary>
        Task<TerminalTask<TPayload>> CreateTaskAsync<TPayload>(Guid terminalId, string componentKey, TerminalTaskBody<TPayload> task, bool sync = false, CancellationToken cancellationToken = default)
            where TPayload : class;

        Task<TerminalIdsResponse> CreateBulkTaskAsync(string componentKey, TerminalBulkTaskBody body, bool? includeOfflineComponent = false, CancellationToken cancellationToken = default);

        Task<List<TerminalTask<TPayload>>> GetLastReceivedTasksAsync<TPayload>(int taskCount, string searchStr, CancellationToken cancellationToken = default)
            where TPayload : class;

        /// <summary>
        /// Reports failure as false instead of throwing; when filePath is set, the file is uploaded
        /// together with the status and result.
        /// </summary>
        Task<bool> TryUpdateTaskAsync(Guid taskId, TerminalTaskStatus status, object? result = null, string? filePath = null, CancellationToken cancellationToken = default);
    }
}
