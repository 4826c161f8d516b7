/*
 * SyncItem holds one pending change: its ids, server type, update ticks, privacy and grouping
 * flags, and a JSON body. The body is either passed in directly or produced on first read by a
 * serializer delegate. Both non-private constructors chain to the private one for the shared
 * properties, and each then sets only one body source. SyncSnapshot pairs a list of such items
 * with a list of case ids.
 */
using System.Collections.Generic;

namespace GalneRen.Infrastructure.Persistence.Sync
{
    // Eine einzelne Änderung, die an den Server zu übertragen ist. SerializedJson
    // ist lazy: nur berechnet, wenn der Aufrufer darauf zugreift, danach
    // zwischengespeichert.
    public sealed class SyncItem
    {
        /// <summary>
        /// Only the internal constructor sets this; the public constructor leaves it null and fills
        /// _json instead.
        /// </summary>
        private readonly System.Func<string> _serialize;
        private string _json;

        public SyncItem(
            System.Guid       id,
            string            serverType,
            System.Guid?      caseId,
            long              updatedTicks,
            string            serializedJson,
            bool              isPrivate     = false,
            System.Guid?      atomicGroupId = default,
            bool              groupUpdates  = false)
            : this(id, serverType, caseId, updatedTicks, isPrivate, atomicGroupId, groupUpdates)
        {
            _json = serializedJson;
        }

        internal SyncItem(
            System.Guid       id,
            string            serverType,
            System.Guid?      caseId,
            long              updatedTicks,
            System.Func<string> serialize,
            bool              isPrivate,
            System.Guid?      atomicGroupId,
            bool              groupUpdates)
            : this(id, serverType, caseId, updatedTicks, isPrivate, atomicGroupId, groupUpdates)
        {
            _serialize = serialize;
        }

        /// <summary>
        /// Keeps the shared property assignments in one place, so the two body-source constructors
        /// differ only in which field they set.
        /// </summary>
        private SyncItem(
            System.Guid id, string serverType, System.Guid? caseId, long updatedTicks,
            bool isPrivate, System.Guid? atomicGroupId, bool groupUpdates)
        {
            Id            = id;
            ServerType    = serverType;
            CaseId        = caseId;
            UpdatedTicks  = updatedTicks;
            IsPrivate     = isPrivate;
            AtomicGroupId = atomicGroupId;
            GroupUpdates  = groupUpdates;
        }

        public System.Guid Id { get; }
        public string ServerType { get; }
        public System.Guid? CaseId { get; }
        public long UpdatedTicks { get; }

        public bool IsPrivate { get; }

        public System.Guid? AtomicGroupId { get; }

        public bool GroupUpdates { get; }

        /// <summary>
        /// The ??= operator calls _serialize only while _json is null, then stores the result for
        /// later reads. If the delegate returns null, the next read calls it again.
        /// </summary>
        public string SerializedJson => _json ??= _serialize();
    }

    /// <summary>
    /// Sicht auf die noch nicht abgeglichenen Änderungen (Items) zusammen mit
    /// den Ids aller betroffenen Fälle (AllCaseIds).
    /// </summary>
    public sealed record SyncSnapshot(
        IReadOnlyList<SyncItem> Items,
        IReadOnlyList<System.Guid> AllCaseIds);
}
