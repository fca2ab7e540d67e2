using RMS.Data;
using RMS.Runtime;
using Shark;
using Shark.Runtime;
using System;
using System.Linq;
using System.Threading;

namespace POS.Runtime
{
    /// <summary>
    /// A unique identifier provider for different types of POS entities
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class Identification<T> where T : class, IUniqueID, ICloneable<T>
    {
        private static ulong LastUniqueID = 0;
        private static readonly object Locker = new object();

        /// <summary>
        /// Generates unique identifier for the POS object. Requested <seealso cref="ulong"/>
        /// identifier will be unique (Difference between two sequential requests will be at least 1)
        /// within the application. The given identifier won't be cleared as it is created within the
        /// POS time frame.
        /// </summary>
        /// <returns></returns>
        public static ulong GenerateUniqueIdentifier()
        {
            ulong _uID;

            // One lock per closed type T, so two different entity types may draw the same number;
            // uniqueness holds only within one T.
            lock (Locker)
            {
                do
                {
                    // Milliseconds elapsed since the fixed start time, so the value only grows
                    // with the clock. For example 1,000 seconds after that start gives 1,000,000.
                    _uID = (ulong)(RMSTime.UtcNow - RMS.Common.GlobalSettings.BeginOfTime).TotalMilliseconds;

                    // Waits 10 ms before the loop test, so a retry reads a later clock value
                    // instead of spinning on the same millisecond.
                    System.Threading.Thread.CurrentThread.Join(10);
                }
                while (_uID <= LastUniqueID || Cache<ulong, T>.HasEntry(_uID));

                LastUniqueID = _uID;
            }

            return _uID;
        }
    }

    /// <summary>
    /// Provides ability to index pos-base items, located in a fixed shared container.
    /// </summary>
    public class POSIndexer
    {
        private System.Collections.Generic.Dictionary<ulong, System.Collections.Generic.HashSet<ulong>> _Indexes = new System.Collections.Generic.Dictionary<ulong, System.Collections.Generic.HashSet<ulong>>();
            
        /// <summary>
        /// Adds the given index to the specified group.
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="index"></param>
        public void Add(ulong groupID, ulong index)
        {
            System.Collections.Generic.HashSet<ulong> _HashSet = null;

            // The dictionary lock is held only to find or create the group's set; the set itself
            // is then locked on its own, so callers working on different groups do not block each
            // other.
            lock (_Indexes)
            {
                if (!_Indexes.ContainsKey(groupID))
                    _Indexes[groupID] = new System.Collections.Generic.HashSet<ulong>();

                _HashSet = _Indexes[groupID];
            }

            lock (_HashSet)
            {
                _HashSet.Add(index);
            }
        }
        /// <summary>
        /// Removes the given index from the indexer.
        /// </summary>
        /// <param name="index"></param>
        public void Remove(ulong index)
        {
            System.Collections.Generic.HashSet<ulong>[] _HashSets = null;

            lock (_Indexes)
            {
                // Takes a snapshot of the sets so the dictionary lock is not held while each set
                // is locked in turn; a group added after the snapshot is not searched.
                _HashSets = _Indexes.Values.ToArray();
            }

            if (_HashSets != null)
            {
                // An index may sit in more than one group, and this removes it from every group it
                // is in. Empty groups stay in the dictionary.
                foreach (System.Collections.Generic.HashSet<ulong> _HashSet in _HashSets)
                {
                    lock (_HashSet)
                    {
                        _HashSet.Remove(index);
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether the index is in the group; a group that was never added gives false.
        /// </summary>
        public bool Has(ulong groupID, ulong index)
        {
            System.Collections.Generic.HashSet<ulong> _HashSet = null;

            lock (_Indexes)
            {
                if (_Indexes.ContainsKey(groupID))
                    _HashSet = _Indexes[groupID];
            }

            if (_HashSet == null)
                return false;

            lock (_HashSet)
            {
                return _HashSet.Contains(index);
            }
        }
        /// <summary>
        /// Counts the indexes for the specified group.
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public int Count(ulong groupID)
        {
            System.Collections.Generic.HashSet<ulong> _HashSet = null;

            lock (_Indexes)
            {
                if (_Indexes.ContainsKey(groupID))
                    _HashSet = _Indexes[groupID];
            }

            if (_HashSet == null)
                return 0;

            lock (_HashSet)
            {
                return _HashSet.Count;
            }
        }
        /// <summary>
        /// Gets all of the indexes for the specified group.
        /// </summary>
        /// <param name="groupID"></param>
        /// <returns></returns>
        public ulong[] Get(ulong groupID)
        {
            System.Collections.Generic.HashSet<ulong> _HashSet = null;

            lock (_Indexes)
            {
                if (_Indexes.ContainsKey(groupID))
                    _HashSet = _Indexes[groupID];
            }

            if (_HashSet == null)
                return new ulong[0];

            lock (_HashSet)
            {
                // Returns a copy, so the caller may enumerate it while other threads change the
                // group.
                return _HashSet.ToArray();
            }
        }
    }
}
