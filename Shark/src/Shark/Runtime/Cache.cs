using System.IO;
using System.Linq;
using Shark;
using Shark.Utilities;
using Shark.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

namespace Shark.Runtime
{
    /// <summary>
    /// Defines an object that holds control of data caching and provides an access point to cached data and
    /// caching data of an application domain
    /// </summary>
    /// <typeparam name="TIndex">Type of unique index of each entry in cache</typeparam>
    /// <typeparam name="TData">Type of data stored in each entry in cache</typeparam>
    public abstract class Cache<TIndex, TData>
    {
        /// <summary>
        /// ID of caching space allocated to current cache
        /// </summary>
        private static UInt64 _Identifier = 0;
        /// <summary>
        /// Serializer that is used to serialize cached data
        /// </summary>
        private static Serializer _Serializer = CacheController.DefaultSerializer;
        /// <summary>
        /// Currenetly cached entries of data that has counterpart in file system
        /// </summary>
        private static readonly Dictionary<TIndex, WeakReference> _Entries = new Dictionary<TIndex, WeakReference>();
        /// <summary>
        /// Index of currently cached entries data file that are indexed by an id corresponding to data stored in them
        /// </summary>
        private static readonly Dictionary<TIndex, UInt64> _EntryFileIndexes = new Dictionary<TIndex, UInt64>();
        /// <summary>
        /// Entries that after cleaning up and disposal of cached entry their files should be removed
        /// </summary>
        internal static readonly HashSet<TIndex> DeletingIndexes = new HashSet<TIndex>();

        /// <summary>
        /// Current file index for further data caching
        /// </summary>
        private static UInt64 _CurrentFileIndex = 0;
        /// <summary>
        /// Last modified time of current cache that has been stored in file
        /// </summary>
        private static DateTime? lastEntryModifiedUtc;
        /// <summary>
        /// Deleting index that is going to be removed
        /// </summary>
        private static int _DeletingCurrentIndex = -1;

        /// <summary>
        /// Initializes caching capabilities
        /// </summary>
        static Cache()
        {
            // Initialize caching-space
            _Identifier = CacheController.Allocate<TIndex, TData>();

            // An identifier of 0 means no caching space was allocated; the rest of setup is
            // skipped, SpaceAllocated stays false and CacheDirectory is empty.
            if (_Identifier == 0)
                // Invalid caching ID was got which indicates caching capabilities are out of caohing space
            {
                if (Shark.Framework.LogEnabled)
                    Log<Cache<TIndex, TData>>.Error("Caching space is not allocated");
                return;
            }

            // Prepare folder structure for caching
            if (!Directory.Exists(CacheDirectory))
            {
                try
                {
                    Directory.CreateDirectory(CacheDirectory);
                }
                catch (Exception)
                {
                    if (Shark.Framework.LogEnabled)
                        Log<Cache<TIndex, TData>>.Error("Could not create cache directory");
                }
            }

            // Load currently cached data index files to memory
            lock (_Entries)
            {
                // Starts empty so that, if the listing fails, the loop below runs zero times.
                string[] indexFiles = new string[0];

                try
                {
                    indexFiles = Directory.GetFiles(CacheDirectory, "*.i");
                }
                catch (Exception)
                {
                    if (Shark.Framework.LogEnabled)
                        Log<Cache<TIndex, TData>>.Error("Could not load entry indexes");
                }

                foreach (string indexFile in indexFiles)
                {
                    FileStream indexFileStream = null;
                    // Only the trailing "i" is removed, so the same base name can be given the "a"
                    // and "b" extensions.
                    string indexFileName = indexFile.Substring(0, indexFile.Length - 1);

                    string aFile = indexFileName + "a", bFile = indexFileName + "b";

                    try
                    {
                        // Validate index existence
                        if (!File.Exists(aFile) && !File.Exists(bFile))
                        {
                            // An index file with neither data file is left over and is deleted
                            // without loading.
                            File.Delete(indexFile);
                            continue;
                        }

                        // File must be a valid index (file) name
                        UInt64 id;
                        // Files whose base name is not a number are skipped but not deleted.
                        if (!UInt64.TryParse(Path.GetFileNameWithoutExtension(indexFile), out id)) continue;

                        // Open read-access entry index file
                        indexFileStream = File.Open(indexFile, FileMode.Open, FileAccess.Read);

                        try
                        {
                            // Get data index and update caching engine

                            TIndex dataIndex = _Serializer.DeserializeWithLengthPrefix<TIndex>(indexFileStream);

                            indexFileStream.Close();

                            // The next new entry uses the highest loaded id plus one, so existing
                            // files are not overwritten.
                            _CurrentFileIndex = Math.Max(_CurrentFileIndex, id);

                            // When two index files hold the same key, the first one loaded wins
                            // and the other file is left as it is.
                            if (!_Entries.ContainsKey(dataIndex))
                            {
                                // The entry starts with a dead reference, so its object is only
                                // created the first time it is asked for.
                                _Entries[dataIndex] = new WeakReference(null);
                                _EntryFileIndexes[dataIndex] = id; // Index file id
                            }
                        }
                        catch (SerializationException)
                        {
                            // Index file is corrupted, delete it
                            indexFileStream.Close();

                            // A corrupt index file is deleted together with its data files,
                            // because the data can no longer be matched to a key.
                            File.Delete(indexFile);

                            // Delete caching data file
                            if (File.Exists(aFile)) File.Delete(aFile);
                            if (File.Exists(bFile)) File.Delete(bFile);
                        }

                    }
                    catch (Exception)
                    {
                        // Any other error on this file, such as a locked file, is ignored and the
                        // file is left for a later start.
                        if (indexFileStream != null) indexFileStream.Close();
                    }
                }
            }

            // Register control parameter in GUI configurator system
            GUIStaticConfigurators.Register(typeof(Cache<TIndex, TData>), "Runtime Utilities", "Cache Controller", "Controls caching operation for " + typeof(TIndex).GetFriendlyName(true) + " key and " + typeof(TData).GetFriendlyName(true) + " data");

            // Is there any cache that is cleaned up before initialization
            if (CacheController.LastCleanupActionTime != null)
            {
                // A cleanup that ran before this cache type was first used is applied now, using
                // the same action time.
                if (Shark.Framework.LogEnabled)
                    Log<Cache<TIndex, TData>>.Information("Cached data is going to be clean by earlier cleanup request");
                Clear(CacheController.LastCleanupActionTime.Value);
            }

            // Register Clean-up event handler
            CacheController.Cleanup += Clear;
            // These handlers stay attached to the controller for the whole application domain.
            CacheController.RemoveUnusedEntries += _RemoveUnusedEntries;
            CacheController.RemoveDeletedEntryFiles += Cache<TIndex, TData>._RemoveDeletedEntryFiles;
        }

        /// <summary>
        /// Removes deleted caching entry files from storage
        /// </summary>
        private static void _RemoveDeletedEntryFiles()
        {
            // Enter in index locking section
            lock (_Entries)
            {
                // Each call handles at most one pending index, taken in turn; the position wraps
                // by modulo because the set may have shrunk since the last call.
                TIndex index;

                // Enter in deleting-indexes locking section; this will prevent accessing to deleting indexes parameters
                lock (DeletingIndexes)
                {
                    // Is there any index that is waiting to be deleted
                    if (DeletingIndexes.Count == 0) return;

                    // Get next circular deleting index
                    _DeletingCurrentIndex = (_DeletingCurrentIndex + 1) % DeletingIndexes.Count;

                    // Get index that is going to be removed
                    index = DeletingIndexes.ElementAt(_DeletingCurrentIndex);
                }

                // Is there any reference to entry with given index
                if (_Entries.ContainsKey(index) && _Entries[index].IsAlive) return;

                // Get index and caching data files that must be removed
                string indexFile = Path.Combine(CacheDirectory, _EntryFileIndexes[index] + ".i");
                // Data files share the numeric id of the index file and differ only in extension.
                string aFile = Path.Combine(CacheDirectory, _EntryFileIndexes[index] + ".a");
                string bFile = Path.Combine(CacheDirectory, _EntryFileIndexes[index] + ".b");

                // Is there any file left to remove?
                if (!File.Exists(aFile))
                {
                    try
                    {
                        // Remove index file (if exists)
                        if (File.Exists(indexFile))
                        {
                            File.Delete(indexFile);
                            if (Shark.Framework.LogEnabled)
                                Log<Cache<TIndex, TData>>.Information(
                                    "Entry index is deleted",
                                    "Index: " + index,
                                    "File: " + indexFile
                                );
                        }

                        // Remove from caching engine
                        if (_CurrentFileIndex == _EntryFileIndexes[index]) _CurrentFileIndex--;
                        // The deleting-set lock is taken inside the entries lock, the same order
                        // as everywhere else, so the two locks cannot deadlock.
                        lock (DeletingIndexes)
                        {
                            DeletingIndexes.Remove(index);
                        }
                        // The index file is deleted before the maps are updated; if the delete
                        // throws, the index stays queued and is tried again later.
                        _Entries.Remove(index);
                        _EntryFileIndexes.Remove(index);
                    }
                    catch (Exception)
                    {
                        if (Shark.Framework.LogEnabled)
                            Log<Cache<TIndex, TData>>.Error(
                                "Index could not be deleted",
                                "Index: " + index,
                                "File: " + indexFile
                            );
                    }

                }
                else // There are some entry files that was not removed, hold index
                {
                    // While a data file still exists the index is taken off the queue but kept as
                    // an entry, so it can be used again.
                    lock (DeletingIndexes)
                    {
                        DeletingIndexes.Remove(index);
                    }
                }

            }
        }

        /// <summary>
        /// Removes unused entries from storage
        /// </summary>
        private static void _RemoveUnusedEntries()
        {
            // Is it expired?
            if (UnusedEntryExpirationTime.Ticks < 1) return;

            // An expiration of 0 or less turns this cleanup off, which keeps entries forever.
            string[] caFiles;

            // If the directory cannot be listed, this pass does nothing.
            try
            {
                caFiles = Directory.GetFiles(CacheDirectory, "*.a");
            }
            catch (Exception)
            {
                // There is an error while find entry cache
                return;
            }

            // Loop in entry cached files (.a)
            foreach (string caFile in caFiles)
            {
                FileStream inf = null;

                string aFile = caFile;
                string bFile = caFile.Substring(0, caFile.Length - 1) + "b";
                string iFile = caFile.Substring(0, caFile.Length - 1) + "i";

                try
                {
                    // Age is judged by the file system's last-access time of the "a" file, which
                    // depends on how that volume records access times.
                    DateTime lastAccessTime = File.GetLastAccessTimeUtc(aFile);

                    // Is current cache file useless and expired?
                    if (DateTime.UtcNow - lastAccessTime > UnusedEntryExpirationTime)
                    {
                        if (Shark.Framework.LogEnabled)
                            Log<Cache<TIndex, TData>>.Information(
                                "Unused caching data detected",
                                "File: " + aFile
                            );

                        // Is there any index file? (This shouldn't be happened after adding caching data)
                        if (!File.Exists(iFile))
                        {
                            File.Delete(aFile);
                            if (Shark.Framework.LogEnabled)
                                Log<Cache<TIndex, TData>>.Information(
                                    "Not indexed caching data deleted",
                                    "File: " + aFile
                                );

                            // Delete non-index file only if there is caching data file
                            if (File.Exists(bFile))
                            {
                                File.Delete(bFile);
                                if (Shark.Framework.LogEnabled)
                                    Log<Cache<TIndex, TData>>.Information(
                                    "Not indexed caching data deleted",
                                    "File: " + bFile
                                );
                            }

                            continue;
                        }
                        else // Open index file to determine whether this file is valid or not
                        {
                            // The index file is read to get the key, so the live-reference check
                            // below works on the key and not the file name.
                            inf = File.Open(iFile, FileMode.Open, FileAccess.Read);

                            try
                            {
                                // Deserialize index to find cache whether is currently referenced
                                TIndex index = _Serializer.DeserializeWithLengthPrefix<TIndex>(inf);

                                // The stream is closed before the lock is taken, so the file is
                                // not held open while waiting.
                                inf.Close();

                                // This prevents inconsistency condition by acquiring lock on entry held in memory
                                lock (_Entries)
                                {
                                    // Locate the cache entry
                                    if (!_Entries.ContainsKey(index) || !_Entries[index].IsAlive)
                                    {
                                        // There is no reference to this cache anymore, REMOVE IT!
                                        File.Delete(aFile);
                                        if (Shark.Framework.LogEnabled)
                                            Log<Cache<TIndex, TData>>.Information(
                                            "Unused caching data deleted",
                                            "File: " + aFile
                                        );

                                        // Remove extended entry file if there is any
                                        if (File.Exists(bFile))
                                        {
                                            File.Delete(bFile);
                                            if (Shark.Framework.LogEnabled)
                                                Log<Cache<TIndex, TData>>.Information(
                                                    "Unused caching data deleted",
                                                    "File: " + bFile
                                            );
                                        }

                                        // After the data files are gone the key is queued, so the
                                        // removal of deleted entry files later drops the index
                                        // file and the map entries.
                                        lock (Cache<TIndex, TData>.DeletingIndexes)
                                        {
                                            Cache<TIndex, TData>.DeletingIndexes.Add(index);
                                        }
                                    }
                                    else
                                    {
                                        if (Shark.Framework.LogEnabled)
                                            Log<Cache<TIndex, TData>>.Warning(
                                            "Caching data is still referenced",
                                            "Index: " + index,
                                            "File: " + aFile
                                        );
                                    }
                                }
                            }
                            catch (SerializationException)
                            {
                                // When the index cannot be read, the index and its data are
                                // deleted, because the key it would map to is unknown.
                                inf.Close();

                                // Data or index file is corrupted, delete them
                                File.Delete(iFile);
                                if (Shark.Framework.LogEnabled)
                                    Log<Cache<TIndex, TData>>.Information(
                                            "Corrupted index deleted",
                                            "File: " + iFile
                                );

                                File.Delete(aFile);
                                if (Shark.Framework.LogEnabled)
                                    Log<Cache<TIndex, TData>>.Information(
                                            "Unused caching data deleted",
                                            "File: " + aFile
                                    );

                                // Remove extended entry file if there is any
                                if (File.Exists(bFile))
                                {
                                    File.Delete(bFile);
                                    if (Shark.Framework.LogEnabled)
                                        Log<Cache<TIndex, TData>>.Information(
                                                "Unused caching data deleted",
                                                "File: " + bFile
                                    );
                                }

                                continue;
                            }

                        }

                    } // ExpiredTime
                }
                catch(Exception exp)
                {
                    // Errors stop only the current file; the loop goes on with the next one.
                    if (inf != null) inf.Close();

                    if (Shark.Framework.LogEnabled)
                        Log<Cache<TIndex, TData>>.Error(
                            "Error detected while finding unused caching data",
                            "Error: " + exp.Message, exp.StackTrace
                    );
                }
            } // loop
        }
        #region Public

        #region Properties

        #region Settings

        /// <summary>
        /// Gets or sets a value that indicates whether cached data should be duplicated to
        /// prevent file corruption
        /// </summary>
        [GUISupport("Settings", "Double caching", "Indicates whether cached data should be duplicated to prevent file corruption")]
        public static bool DoubleCaching
        {
            get
            {
                // Settings are stored once for each key/data type pairing, using the controller's
                // default until a value is set.
                return StoredStates.GetBool<Cache<TIndex, TData>>("double-caching", CacheController.DoubleCachingByDefault);
            }
            set
            {
                StoredStates.Set<Cache<TIndex, TData>>("double-caching", value);
            }
        }
        /// <summary>
        /// Gets or sets a value that indicates whether time informations of cached data will
        /// be retrived from file's information instead of written content
        /// </summary>
        [GUISupport("Settings", "Use file information", "Indicates whether time information of cached data will be retrived from file's information instead of written content")]
        public static bool UseFileInformation
        {
            get
            {
                return StoredStates.GetBool<Cache<TIndex, TData>>("use-file-info", CacheController.UseFileInformationByDefault);
            }
            set
            {
                StoredStates.Set<Cache<TIndex, TData>>("use-file-info", value);
            }
        }
        /// <summary>
        /// Gets or sets a duration after which an unused cache entry will be removed from
        /// caching disk storage
        /// </summary>
        [GUISupport("Settings", "Unused entry expiration time", "Time to keep an unused entry in storage. If this property is set to '0' entries will be kept forever.")]
        public static TimeSpan UnusedEntryExpirationTime
        {
            get
            {
                return StoredStates.GetTimeSpan<Cache<TIndex, TData>>("entry-expiration", CacheController.UnusedEntryExpirationTimeByDefault);
            }
            set
            {
                StoredStates.Set<Cache<TIndex, TData>>("entry-expiration", value);
            }
        }

        #endregion

        #region Informations

        /// <summary>
        /// Gets number of entries currently is cached
        /// </summary>
        [GUISupport("Information", "Number of entries", "Number of currently cached entry")]
        public static int EntryCount
        {
            // Entries waiting for deletion are still in the map, so they are subtracted to count
            // only usable entries.
            get
            {
                // Also include deleting indexes to be reported available in caching system
                lock (_Entries) { lock (DeletingIndexes) { return _Entries.Count - DeletingIndexes.Count; } }
            }
        }
        /// <summary>
        /// Gets directory of caching data
        /// </summary>
        [GUISupport("Information", "Cache directory", "Directory on which caching data is stored")]
        public static string CacheDirectory
        { get { return SpaceAllocated ? Path.Combine(CacheController.CacheDirectory, _Identifier.ToString()) : String.Empty; } }
        /// <summary>
        /// Gets a value that indicates whether current cache is allocated a space to store its entries
        /// </summary>
        [GUISupport("Information", "Space allocated", "Indicates whether current cache is allocated a space to store its entries")]
        public static bool SpaceAllocated
        {
            // 0 is the value the controller returns when it could not allocate a space.
            get { return _Identifier != 0; }
        }
        /// <summary>
        /// Gets date and time (UTC) of information that has been recently entered into this cache
        /// </summary>
        [GUISupport("Information", "Last entry modified time", "Time (UTC) of last entry modification")]
        public static DateTime LastEntryModifiedUtc
        {
            get
            {
                // The lock is on the index map, not the entry map, so this file read never waits
                // on the entries lock.
                lock (_EntryFileIndexes)
                {
                    if (SpaceAllocated && lastEntryModifiedUtc == null)
                    {
                        try
                        {
                            string infoFile = Path.Combine(CacheDirectory, "info");

                            if (File.Exists(infoFile))
                            {
                                byte[] binData = File.ReadAllBytes(infoFile);
                                // The "info" file has to be exactly 8 bytes; any other size is
                                // ignored and the time stays unknown.
                                if (binData.Length == sizeof(long))
                                {
                                    long[] ticksBuffer = new long[1];
                                    Buffer.BlockCopy(binData, 0, ticksBuffer, 0, sizeof(long));

                                    lastEntryModifiedUtc = new DateTime(ticksBuffer[0]);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }

                // DateTime.MinValue means no time is known, or no space was allocated.
                return lastEntryModifiedUtc ?? DateTime.MinValue;
            }
            internal set
            {
                lock (_EntryFileIndexes)
                {
                    // The stored time only moves forward; an older value is ignored unless nothing
                    // is stored yet.
                    if (SpaceAllocated && (!lastEntryModifiedUtc.HasValue || lastEntryModifiedUtc < value))
                    {
                        try
                        {
                            byte[] binData = new byte[sizeof(long)];
                            // The ticks are written as 8 bytes in the machine's byte order, the
                            // same way the getter reads them back.
                            Buffer.BlockCopy(new long[] { value.Ticks }, 0, binData, 0, sizeof(long));

                            File.WriteAllBytes(Path.Combine(CacheDirectory, "info"), binData);

                            lastEntryModifiedUtc = value;
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
        /// <summary>
        /// Gets clone copy of currenetly referenced caching entries
        /// </summary>
        public static CacheEntry<TIndex, TData>[] Entries
        {
            get
            {
                TIndex[] cachedIndexes;
                // Keys are copied under the lock, and entries are looked up outside it, so the
                // result can miss keys changed in between.
                lock (_Entries) { cachedIndexes = _Entries.Keys.ToArray(); }
                return GetEntries(cachedIndexes);
            }
        }
        /// <summary>
        /// Gets indexes corresponded to currently cached data
        /// </summary>
        public static TIndex[] Indexes
        {
            get
            {
                TIndex[] cachedIndexes;
                lock (_Entries) { cachedIndexes = _Entries.Keys.ToArray(); }

                List<TIndex> indexes = new List<TIndex>();
                // Keys waiting for deletion are left out, matching what HasEntry reports.
                foreach (TIndex index in cachedIndexes)
                    lock (DeletingIndexes)
                {
                    if (!DeletingIndexes.Contains(index)) indexes.Add(index);
                }

                return indexes.ToArray();
            }
        }
        /// <summary>
        /// Gets currently cached data
        /// </summary>
        public static TData[] Data
        {
            get
            {
                TIndex[] cachedIndexes = Indexes;
                TData[] datasets = new TData[cachedIndexes.Length];
                for (int i = 0; i < cachedIndexes.Length; i++)
                    datasets[i] = Retrive(cachedIndexes[i]);

                return datasets;
            }
        }
        /// <summary>
        /// Gets and sets serializer for caching operation
        /// </summary>
        public static Serializer Serializer
        {
            get { return _Serializer; }
            set
            {
                // A null value, or one of the same serializer type, leaves the current serializer
                // in place.
                if (value != null && value.GetType() != _Serializer.GetType())
                {
                    if (Shark.Framework.LogEnabled)
                        Log<Cache<TIndex, TData>>.Information(
                            "Serializer is changed",
                            "Old: " + _Serializer.GetType().GetFriendlyName(true),
                            "New: " + value.GetType().GetFriendlyName(true)
                        );

                    _Serializer = value;
                }
            }
        }

        #endregion

        #endregion
        #endregion

        #region General

        /// <summary>
        /// Determines whether cached data includes all of specified indexes
        /// </summary>
        /// <param name="indexes">Indexes to determin their existence in caching data</param>
        /// <returns>A value indicates whether caching data includes all of specified indexes</returns>
        public static bool HasAllEntries(params TIndex[] indexes)
        {
            // An empty list returns true when space is allocated, since no index is missing.
            if (!SpaceAllocated) return false;

            lock (_Entries)
            {
                foreach (TIndex index in indexes)
                    if (!HasEntry(index)) return false;
            }
            return true;
        }
        /// <summary>
        /// Determines whether cached data includes any of specified indexes
        /// </summary>
        /// <param name="indexes">Indexes to determin their existence in caching data</param>
        /// <returns>A value indicates whether caching data includes any of specified indexes</returns>
        public static bool HasAnyEntry(params TIndex[] indexes)
        {
            // An empty list returns false.
            if (!SpaceAllocated) return false;

            lock (_Entries)
            {
                foreach (TIndex index in indexes)
                    if (HasEntry(index)) return true;
            }
            return false;
        }
        /// <summary>
        /// Determines whether cached data includes specified index or not
        /// </summary>
        /// <param name="index">An index to determine its existence in caching data</param>
        /// <returns>A value indicates whether caching data includes specified index</returns>
        public static bool HasEntry(TIndex index)
        {
            // A key waiting for deletion counts as absent even though it is still in the map.
            if (index == null || !SpaceAllocated) return false;

            lock (_Entries)
            {
                if (!_Entries.ContainsKey(index)) return false;

                // See whether is there any index wait to be removed
                lock (DeletingIndexes)
                {
                    return !DeletingIndexes.Contains(index);
                }
            }
        }
        /// <summary>
        /// Tries to allocate and retrive caching entry with specified index
        /// </summary>
        /// <param name="index">An index to get specified caching entry</param>
        /// <param name="entry">Allocated caching entry with specified index</param>
        /// <returns>A value indicates whether there is any caching entry associated with specified index</returns>
        public static bool TryGetOrCreateEntry(TIndex index, out CacheEntry<TIndex, TData> entry)
        {
            if (index == null) throw new ArgumentNullException("Invalid index", "index");
            if (!SpaceAllocated) throw new InvalidOperationException("Caching space is not allocated");

            lock (_Entries)
            {
                // A key in the map is returned even when it waits for deletion; it stays queued
                // and can still be removed once nothing references it.
                if (_Entries.ContainsKey(index))
                {
                    entry = _Entries[index].Target as CacheEntry<TIndex, TData>;
                    if (entry == null)
                    {
                        // A collected entry object is created again from its stored file id, so
                        // the object is rebuilt but the same files are used.
                        entry = new CacheEntry<TIndex, TData>(index, _EntryFileIndexes[index]);
                        _Entries[index].Target = entry;
                    }

                    return true;
                }
                else // Create new file for new entry
                {
                    FileStream inf = null;

                    try
                    {
                        // Create new index file to store new cached data index
                        inf = File.Open(Path.Combine(CacheDirectory, (_CurrentFileIndex + 1) + ".i"), FileMode.OpenOrCreate, FileAccess.Write);
                        Serializer.SerializeWithLengthPrefix(inf, index);
                        inf.Close();

                        entry = new CacheEntry<TIndex, TData>(index, _CurrentFileIndex + 1);

                        _Entries[index] = new WeakReference(null);
                        // The counter is raised only after the file is written, so a failed write
                        // does not use up an id.
                        _EntryFileIndexes[index] = ++_CurrentFileIndex;

                        _Entries[index].Target = entry;

                        // Append index to deleting indexes list in order to remove in first good chance
                        lock (DeletingIndexes)
                        {
                            // A new entry is queued for deletion at once; the cleanup skips it
                            // while it is referenced, and drops its index file once no data file
                            // exists.
                            DeletingIndexes.Add(index);
                        }

                        return true;
                    }
                    catch (Exception)
                    {
                        if (inf != null) inf.Close();
                        entry = null;
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Tries to retrive caching entry with specified index
        /// </summary>
        /// <param name="index">An index to get specified caching entry</param>
        /// <param name="entry">Allocated caching entry with specified index</param>
        /// <returns>A value indicates whether there is any caching entry associated with specified index</returns>
        public static bool TryGetEntry(TIndex index, out CacheEntry<TIndex, TData> entry)
        {
            if (index == null) throw new ArgumentNullException("Invalid index", "index");

            entry = null;
            lock (_Entries)
            {
                WeakReference weakRef;
                // Keys waiting for deletion are reported as missing, so reads and deletes do not
                // reach them.
                if (!_Entries.TryGetValue(index, out weakRef)) return false;

                lock (DeletingIndexes)
                {
                    if (DeletingIndexes.Contains(index)) return false;
                }

                entry = weakRef.Target as CacheEntry<TIndex, TData>;
                if (entry == null)
                {
                    entry = new CacheEntry<TIndex, TData>(index, _EntryFileIndexes[index]);
                    _Entries[index].Target = entry;
                }

                return true;
            }
        }
        /// <summary>
        /// Gets caching entries with specified indexes
        /// </summary>
        /// <param name="indexes">Indexes to get caching entries</param>
        /// <returns>Caching entries corresponded to specified indexes</returns>
        public static CacheEntry<TIndex, TData>[] GetEntries(params TIndex[] indexes)
        {
            List<CacheEntry<TIndex, TData>> entriesData = new List<CacheEntry<TIndex, TData>>();

            foreach (TIndex index in indexes)
            {
                // Null keys are skipped here, while TryGetEntry would throw for them.
                if (index == null) continue;

                CacheEntry<TIndex, TData> entry;
                if (TryGetEntry(index, out entry))
                    entriesData.Add(entry);
            }

            return entriesData.ToArray();
        }
        /// <summary>
        /// Gets caching entry with specified index
        /// </summary>
        /// <param name="index">Index to get caching entry</param>
        /// <returns>Caching entry corresponded to specified indexes</returns>
        public static CacheEntry<TIndex, TData> GetEntry(TIndex index)
        {
            if (index == null) throw new ArgumentNullException("Invalid index", "index");

            CacheEntry<TIndex, TData> entry = null;
            TryGetEntry(index, out entry);

            // Missing keys and keys waiting for deletion both end up here.
            if (entry == null) throw new IndexOutOfRangeException("No entry is associated with provided index");

            return entry;
        }

        #endregion

        #region Data

        /// <summary>
        /// Retrives data of a cache entry with privided index
        /// </summary>
        /// <param name="index">An index to find associated caching entry</param>
        /// <param name="onFailed">Return value if caching entry is not available</param>
        /// <returns>Cached data of caching entry associated with specified index</returns>
        public static TData Retrive(TIndex index, TData onFailed)
        {
            if (index == null) return onFailed;

            CacheEntry<TIndex, TData> entry;
            TData data;
            // A lookup can create an index file for a key that did not exist yet, even when no
            // data is then found.
            return !TryGetOrCreateEntry(index, out entry) || !entry.TryRetriveData(out data) ? onFailed : data;
        }
        /// <summary>
        /// Retrives data of a cache entry with privided index
        /// </summary>
        /// <param name="index">An index to find associated caching entry</param>
        /// <returns>Cached data of caching entry associated with specified index</returns>
        public static TData Retrive(TIndex index)
        {
            return Retrive(index, default(TData));
        }
        
        /// <summary>
        /// Gets creation time (UTC) of data that is cached in specified index
        /// </summary>
        /// <param name="index">An index to determine creation time of associated cached data</param>
        /// <param name="onFailed">Return value when creation time is failed to retrive</param>
        /// <returns>Creation time (UTC) of data that is cached in specified index</returns>
        public static DateTime GetCreationTimeUtc(TIndex index, DateTime onFailed)
        {
            if (index == null) return onFailed;

            CacheEntry<TIndex, TData> entry;
            DateTime creationTimeUtc;
            return !TryGetEntry(index, out entry) || !entry.TryRetriveCreationTimeUtc(out creationTimeUtc) ? onFailed : creationTimeUtc;
        }
        /// <summary>
        /// Gets creation time (UTC) of data that is cached in specified index
        /// </summary>
        /// <param name="index">An index to determine creation time of associated cached data</param>
        /// <returns>Creation time (UTC) of data that is cached in specified index</returns>
        public static DateTime GetCreationTimeUtc(TIndex index)
        {
            // When the time is unknown, the current time is returned by default, not a minimum
            // value.
            return GetCreationTimeUtc(index, DateTime.UtcNow);
        }

        /// <summary>
        /// Gets last modification time (UTC) of data that is cached in specified index
        /// </summary>
        /// <param name="index">An index to determine last modification time of associated cached data</param>
        /// <param name="onFailed">Return value when last modification time is failed to retrive</param>
        /// <returns>Last modification time (UTC) of data that is cached in specified index</returns>
        public static DateTime GetLastModifiedUtc(TIndex index, DateTime onFailed)
        {
            if (index == null) return onFailed;

            CacheEntry<TIndex, TData> entry;
            DateTime lastModifiedUtc;
            return !TryGetEntry(index, out entry) || !entry.TryRetriveLastModifiedUtc(out lastModifiedUtc) ? onFailed : lastModifiedUtc;
        }
        /// <summary>
        /// Gets last modification time (UTC) of data that is cached in specified index
        /// </summary>
        /// <param name="index">An index to determine last modification time of associated cached data</param>
        /// <returns>Last modification time (UTC) of data that is cached in specified index</returns>
        public static DateTime GetLastModifiedUtc(TIndex index)
        {
            // When the time is unknown, DateTime.MinValue is returned by default.
            return GetLastModifiedUtc(index, DateTime.MinValue);
        }

        /// <summary>
        /// Updates data of a cached entry with specified index
        /// </summary>
        /// <param name="index">An index to find caching entry with</param>
        /// <param name="data">A dataset to store in caching entry</param>
        /// <param name="lastModifiedUtc">Time (UTC) of action is about to be performed</param>
        public static bool Update(TIndex index, TData data, DateTime lastModifiedUtc)
        {
            if (index == null) return false;

            CacheEntry<TIndex, TData> entry;
            // Creates the entry when it is missing, so an update always has a target.
            return TryGetOrCreateEntry(index, out entry) && entry.Update(data, lastModifiedUtc);
        }
        /// <summary>
        /// Updates data of a cached entry with specified index
        /// </summary>
        /// <param name="index">An index to find caching entry with</param>
        /// <param name="data">A dataset to store in caching entry</param>
        public static bool Update(TIndex index, TData data)
        {
            return Update(index, data, DateTime.UtcNow);
        }

        /// <summary>
        /// Deletes date of a cached entry with specified index
        /// </summary>
        /// <param name="index">An index to find caching entry with</param>
        /// <param name="actionTimeUtc">Time (UTC) of action is about to be performed</param>
        public static bool Delete(TIndex index, DateTime actionTimeUtc)
        {
            if (index == null) throw new ArgumentNullException("Invalid index", "index");

            CacheEntry<TIndex, TData> entry;
            // A missing entry is not created; the result is false instead.
            return TryGetEntry(index, out entry) && entry.Delete(actionTimeUtc);
        }
        /// <summary>
        /// Deletes date of a cached entry with specified index
        /// </summary>
        /// <param name="index">An index to find caching entry with</param>
        public static bool Delete(TIndex index)
        {
            return Delete(index, DateTime.UtcNow);
        }

        #endregion

        /// <summary>
        /// Removes all cached data that assigned to the application domain
        /// </summary>
        /// <param name="actionTimeUtc">Time (UTC) of action is about to be performed</param>
        public static void Clear(DateTime actionTimeUtc)
        {

            //Retrive all entries
            lock (_Entries)
            {
                // Reset last entry modified time variable
                lastEntryModifiedUtc = null;

                // Lock on _Entries is re-entrant here, since Entries takes the same lock on the
                // same thread.
                CacheEntry<TIndex, TData>[] currentEntries = Entries;

                // With no entries nothing else would record the clear, so the action time is
                // stored directly.
                if (currentEntries.Length == 0) // There is no cached entry to be removed
                // At least we must mark store last modification time
                    LastEntryModifiedUtc = actionTimeUtc;
                else
                {
                    // Each entry records the deletion with the same action time; the files are
                    // removed later by the cleanup handlers.
                    foreach (CacheEntry<TIndex, TData> entry in currentEntries) entry.Delete(actionTimeUtc);
                }
            }

            if (Shark.Framework.LogEnabled)
                Log<Cache<TIndex, TData>>.Information("Cache is clean");
        }

        /// <summary>
        /// CLears cached data that assigned to the application domain
        /// </summary>
        public static void Clear()
        {
            Clear(DateTime.UtcNow);
        }
    }
}
