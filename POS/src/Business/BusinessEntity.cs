/*
 * Provides the base for point-of-sale entities that are thin handles over cached records. An
 * instance stores only its cache key and reads its record again on every access. The operator
 * registered for the record type through SynchronizationContractAttribute decides validity, and
 * every lookup, listing and search filters through it. All builds the full list, Populate keeps a
 * snapshot of it that is rebuilt after data changes, and Search narrows either that list or the
 * previous search result. Static fields exist separately for each closed generic type, so each
 * entity kind has its own snapshot and search memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shark.Runtime;
using POS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;

namespace POS.Business
{
    /// <summary>
    /// B is the concrete entity type itself, which lets the static members below create and return
    /// instances of that type; T is the cached record type.
    /// </summary>
    public abstract class BusinessEntity<B, T>
        : SynchronizedEntity<T>
        , IHistorical
        , ITypeScopeDistinguishable
        , IUniqueID where B : BusinessEntity<B, T>, new()
        where T : class, IUniqueID, IHistorical, ICloneable<T>
    {
        #region Class Logic
        /// <summary>
        /// A null entity converts to a null identifier; otherwise the identifier carries the
        /// record's ID, which is 0 when the record is no longer cached.
        /// </summary>
        public static implicit operator Data.Identifier(BusinessEntity<B, T> entity) { return entity != null ? new Data.Identifier { ID = entity.ID } : null; }

        public abstract string SearchableForm { get; }
        
        public ulong TypeScopeUniqueIdentifier { get; private set; }
        
        public ITypeScopeDistinguishable TypeScopeUniqueInstance
        {
            get
            {
                return Cache<ulong, T>.GetEntry(this.TypeScopeUniqueIdentifier);
            }
        }

        /// <summary>
        /// The ID is read from the current record, not from the stored key, so it becomes 0 once
        /// the record is gone from the cache.
        /// </summary>
        public ulong ID { get { return (ulong)(((IUniqueID)Data)?.ID ?? 0); } }
        
        /// <summary>
        /// Gets creation time of original data
        /// </summary>
        public DateTime CreationTime
        {
            get { return ((IHistorical)Data)?.CreationTime ?? RMSTime.BeginOfTime; }
        }

        /// <summary>
        /// Gets last update time of original data
        /// </summary>
        public DateTime LastUpdate
        {
            get { return ((IHistorical)Data)?.LastUpdate ?? RMSTime.BeginOfTime; }
        }

        /// <summary>
        /// No record is held here: each access goes back to the cache, so two reads in one method
        /// can see different records if the cache changes between them.
        /// </summary>
        protected T Data { get { return Cache<ulong, T>.Retrive(this.TypeScopeUniqueIdentifier); } }

        public T CloneData() { return ((ICloneable<T>)Data)?.Clone() ?? null; }
        #endregion

        #region Entity Class Interface
        public bool IsValid
        {
            get
            {
                var syncOp = SynchronizationContractAttribute.Get<T>();
                return syncOp.IsValid(Data);
            }
        }

        private static DateTime _LastPopulateDataTimeUtc = DateTime.MinValue;
        private static object _PopulationLocker = new object();
        private static B[] _LastPopulateResults = null;

        /// <summary>
        /// Records of one batch can share their modification time, so a snapshot built while a
        /// batch is applied is dropped once it has been applied.
        /// </summary>
        static BusinessEntity()
        {
            // Resetting the time to MinValue makes the comparison in Populate succeed on its next
            // call, so the snapshot is rebuilt.
            DataUpdated += () => { lock (_PopulationLocker) _LastPopulateDataTimeUtc = DateTime.MinValue; };
        }

        private static string _LastSearchQuery = null;
        private static B[] _LastSearchResults = new B[0];
        /// <summary>
        /// A query that begins with the previous query is matched only against the previous
        /// results, since any text containing the longer query also contains the shorter one; after
        /// "co", a search for "cof" scans just the "co" matches. A null query returns All and
        /// leaves the remembered query as it was. Both sides are lowercased and passed through
        /// ToASCII before matching.
        /// </summary>
        public static B[] Search(string query, bool useLastResults = true)
        {
            if (query == null) return All;

            query = query.ToLower().ToASCII();

            B[] ba;
            if (useLastResults && _LastSearchQuery != null && query.IndexOf(_LastSearchQuery) == 0)
            {
                ba = _LastSearchResults;
            }
            else
            {
                ba = All;
            }

            var r = new List<B>();
            for (int j = 0; j < ba.Length; j++)
            {
                var s = ba[j].SearchableForm;
                // A null SearchableForm gives a null index, and null >= 0 is false, so that entity
                // is skipped.
                if (s?.ToLower()?.ToASCII().IndexOf(query) >= 0) r.Add(ba[j]);
            }
            _LastSearchResults = r.ToArray();
            _LastSearchQuery = query;

            return _LastSearchResults;
        }
        #endregion

        #region Generic IEntity<T> Interface Implementation
        /// <summary>
        /// IDs from the "order" list in the state cache are merged with every ID now in the entity
        /// cache. An ID is kept only if its record is still cached and the operator accepts it.
        /// With no registered operator the result is empty.
        /// </summary>
        internal static B[] All
        {
            get
            {
                var syncOp = SynchronizationContractAttribute.Get<T>();
                if (syncOp == null) return new B[0];

                var cachedIndexes = new HashSet<ulong>((RMSStateCache<ulong[]>.Retrive<T>("order", new ulong[0])));
                var cachedIds = new HashSet<ulong>((Cache<ulong, T>.Indexes));
                foreach (var id in cachedIds) if (!cachedIndexes.Contains(id)) cachedIndexes.Add(id);

                var r = new List<B>();
                foreach (var i in cachedIndexes)
                {
                    if (cachedIds.Contains(i) && syncOp.IsValid(Cache<ulong, T>.Retrive(i)))
                        r.Add(new B { TypeScopeUniqueIdentifier = i });
                }

                return r.ToArray();
            }
        }

        public static void Populate(out B[] target)
        {
            // The snapshot is rebuilt when none exists yet or when data was modified after it was
            // taken; all callers share the returned array.
            lock (_PopulationLocker) if (_LastPopulateResults == null || _LastPopulateDataTimeUtc < LastDataModifiedUtc)
                {
                    _LastPopulateDataTimeUtc = LastDataModifiedUtc;
                    _LastPopulateResults = All;
                }
            target = _LastPopulateResults;
        }

        /// <summary>
        /// Counting goes through Populate, so the list is not rebuilt when nothing has changed.
        /// </summary>
        public static int Count
        {
            get
            {
                B[] ba;
                Populate(out ba);
                return ba.Length;
            }
        }

        public static B Get(ulong identifier)
        {
            var syncOp = SynchronizationContractAttribute.Get<T>();

            // Gives null when no operator is registered or when it rejects the record for this ID.
            return syncOp != null && syncOp.IsValid(Cache<ulong, T>.Retrive(identifier)) ?
                (new B { TypeScopeUniqueIdentifier = identifier }) : default(B);
        }

        public static B Get(Data.Identifier identifier) { return identifier != null ? Get(identifier.ID) : default(B); }

        /// <summary>
        /// Null identifiers and rejected records are skipped, so the result can be shorter than the
        /// input; accepted entries keep input order.
        /// </summary>
        public static B[] Get(params Data.Identifier[] identifiers)
        {
            var syncOp = SynchronizationContractAttribute.Get<T>();
            if (syncOp == null) return new B[0];

            var r = new List<B>();
            foreach (var i in identifiers)
            {
                if (i == null) continue;
                if (syncOp.IsValid(Cache<ulong, T>.Retrive(i.ID))) r.Add(new B { TypeScopeUniqueIdentifier = i.ID });
            }

            return r.ToArray();
        }

        /// <summary>
        /// Filters raw IDs the same way as the identifier overload; a repeated ID yields a repeated
        /// entity.
        /// </summary>
        public static B[] Get(params ulong[] identifiers)
        {
            var syncOp = SynchronizationContractAttribute.Get<T>();
            if (syncOp == null) return new B[0];

            var r = new List<B>();
            foreach (var i in identifiers)
            {
                if (syncOp.IsValid(Cache<ulong, T>.Retrive(i))) r.Add(new B { TypeScopeUniqueIdentifier = i });
            }

            return r.ToArray();
        }
        #endregion
    }
}
