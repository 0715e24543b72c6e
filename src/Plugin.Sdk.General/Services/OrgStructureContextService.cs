/*
 * Holds the current org structure snapshot for readers through IOrgStructureContext; code in the
 * same assembly swaps it with Replace.
 */
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Хранит снэпшот текущего контекста оргструктуры.
    /// </summary>
    public sealed class OrgStructureContextService : IOrgStructureContext
    {
        private OrgStructureSnapshot _current = OrgStructureSnapshot.Empty;

        /// <inheritdoc />
        public OrgStructureSnapshot Current => _current;

        /// <summary>
        /// A null snapshot is swapped for OrgStructureSnapshot.Empty, the value the field starts
        /// with.
        /// </summary>
        internal void Replace(OrgStructureSnapshot snapshot) => _current = snapshot ?? OrgStructureSnapshot.Empty;
    }
}
