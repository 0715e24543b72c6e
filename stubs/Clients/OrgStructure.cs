// Stand-in for the maker's Clients.OrgStructure package: the org-structure records (organisation, brand, unit,
// terminal group) with their attributes are kept in memory, so the service's fixed address is never dialled.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Clients.OrgStructure.Interfaces;
using Clients.OrgStructure.Models;

namespace Clients.OrgStructure.Models
{
    public class OrgStructureClientOptions
    {
        public string Server { get; set; }
    }

    /// <summary>Запись оргструктуры; у группы терминалов Id совпадает с Id группы терминалов iiko</summary>
    public class OrgStructureRecord
    {
        public Guid Id { get; set; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
    }
}

namespace Clients.OrgStructure.Interfaces
{
    public interface IOrgStructureClient
    {
        /// <summary>Запись по идентификатору, null если её нет</summary>
        Task<OrgStructureRecord> GetRecordAsync(Guid id, CancellationToken cancellationToken = default);
    }
}

namespace Clients.OrgStructure.Client
{
    public class OrgStructureClient : IOrgStructureClient
    {
        private readonly ConcurrentDictionary<Guid, OrgStructureRecord> _records = new ConcurrentDictionary<Guid, OrgStructureRecord>();

        public OrgStructureClient(OrgStructureClientOptions options)
        {
            Options = options;
        }

        public OrgStructureClientOptions Options { get; }

        /// <summary>Добавляет или заменяет запись (заполняется так, как её хранил бы сервис оргструктуры)</summary>
        public void SaveRecord(OrgStructureRecord record) => _records[record.Id] = record;

        public Task<OrgStructureRecord> GetRecordAsync(Guid id, CancellationToken cancellationToken = default)
        {
            _records.TryGetValue(id, out var record);
            return Task.FromResult(record);
        }
    }
}
