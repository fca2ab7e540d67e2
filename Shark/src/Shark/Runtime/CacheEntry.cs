/*
 * Stores one cache value in files named after the entry's file index: "N.a" as primary, plus "N.b"
 * as backup when double caching is on. Each file holds a 16-byte header of two tick counts
 * (creation, then last modified). Unless the value is null, the header is followed by the value
 * serialized with a length prefix. Reads try the primary file first and then the backup, while
 * writes go to every configured file. A weak reference keeps the last value in memory, and both
 * times are cached after the first read. Update and Delete keep this state, the owning cache's
 * deleting set and its last-modified time in step, then raise EntryModified.
 */
using Shark.Utilities;
using System;
using System.IO;

namespace Shark.Runtime
{
    /// <summary>Represents an entry of a Cache</summary>
    /// <typeparam name="TIndex">Type of cache's indexes</typeparam>
    /// <typeparam name="TData">Type of cache's data</typeparam>
    public class CacheEntry<TIndex, TData>: ITypeScopeDistinguishable
    {
        #region     Variables

        /// <summary>
        /// Names both data files and serves as the identity for type-scoped locking.
        /// </summary>
        private ulong                _FileIndex;

        /// <summary>
        /// Has three states. A non-null reference with a live target holds the cached value. A
        /// non-null reference with a null target means the value must be loaded from disk. A null
        /// reference means the stored value is null, so reads return it without disk access. The
        /// entry starts in the second state.
        /// </summary>
        private WeakReference        DataReference          = new WeakReference(null);
        /// <summary>
        /// Filled by ExtractTimeInformation or Update, and read only after one of them has
        /// succeeded.
        /// </summary>
        private DateTime?            creationTimeUtc        = null;
        private DateTime?            lastModifiedUtc        = null;
        #endregion

        internal CacheEntry(TIndex index, ulong fileIndex)
        {
            this.Index       = index;
            this._FileIndex  = fileIndex;
        }

        /// <summary>Gets the method which the time that entry's information are extracted from</summary>
        public CacheExtractionModes TimeExtractionMode
        {
            // Stays Unknown until times are first read. After that, times are cached and not
            // re-read from disk until the entry is deleted.
            get; private set;
        } = CacheExtractionModes.Unknown;
        /// <summary>Gets the method which the time that entry's temporary data are extracted from</summary>
        public CacheExtractionModes DataExtractionMode
        {
            // Set by TryRetriveData to the file the value came from, and never reset afterwards.
            get; private set;
        } = CacheExtractionModes.Unknown;

        /// <summary>"The custom method to set independance level of entry's instances;" Current instance is considered the same as others if entry's index is the same</summary>
        public ulong TypeScopeUniqueIdentifier { get { return _FileIndex; } }
        /// <summary>"The instance to be used to lock; SHOULD have data integrity;" Current instance is to be used to lock</summary>
        public ITypeScopeDistinguishable TypeScopeUniqueInstance { get { return this; } }

        #region     Events

        /// <summary>
        /// Because this is a static member of a generic class, each TIndex/TData pair has its own
        /// event.
        /// </summary>
        public static event CacheEntryModifiedEventHandler<TIndex, TData> EntryModified;
        #endregion

        #region     Properties

        /// <summary>Gets the file name that contains primary entry's data</summary>
        public string PrimaryFileName
        {
            // For example, file index 12 gives "12.a" inside the cache's directory.
            get { return Path.Combine(Cache<TIndex, TData>.CacheDirectory, _FileIndex + ".a"); }
        }
        /// <summary>Gets the file name that contains backup entry's data</summary>
        public string BackupFileName
        {
            get { return Path.Combine(Cache<TIndex, TData>.CacheDirectory, _FileIndex + ".b"); }
        }
        /// <summary>Gets the entry's index</summary>
        public TIndex Index { get; private set; }

        /// <summary>Gets the entry's data</summary>
        public TData Data
        {
            get
            {
                TData data;
                // Throws instead of returning a default when neither file can be read.
                if (!TryRetriveData(out data)) throw new InvalidOperationException("Could not retrive entry's data");

                return data;
            }
        }
        /// <summary>Gets the entry's creation time in UTC format</summary>
        public DateTime CreationTimeUtc
        {
            get
            {
                lock (this)
                {
                    // Throws when neither file system times nor either file's header can be read.
                    if (!ExtractTimeInformation()) throw new InvalidOperationException("Could not retrive entry's information");

                    return creationTimeUtc.Value;
                }
            }
        }
        /// <summary>Gets the entry's last modified time in UTC format</summary>
        public DateTime LastModifiedUtc
        {
            get
            {
                lock (this)
                {
                    if (!ExtractTimeInformation()) throw new InvalidOperationException("Could not retrive entry's information");

                    return lastModifiedUtc.Value;
                }
            }
        }

        /// <summary>Gets whether the current entry is deleted or not initialized</summary>
        public bool DeletedOrNotInitialized
        {
            get
            {
                // True only when neither file exists. An entry written with a null value still has
                // its header files, so it does not count as deleted.
                lock (this)
                    return !File.Exists(PrimaryFileName) && !File.Exists(BackupFileName);
            }
        }
        #endregion

        #region     Inner Tasks

        private bool ExtractTimeInformation()
        {
            // Once a mode is set, the cached times are returned with no disk access.
            if (TimeExtractionMode != CacheExtractionModes.Unknown) return true;

            // When enabled for this cache type, file system times are tried first, with the
            // primary file preferred over the backup.
            if (Cache<TIndex, TData>.UseFileInformation)
            {
                var hasAnyFiles = false;

                if (File.Exists(PrimaryFileName))
                {
                    hasAnyFiles = true;

                    try
                    {
                        creationTimeUtc   = File.GetCreationTimeUtc(PrimaryFileName);
                        lastModifiedUtc   = File.GetLastWriteTimeUtc(PrimaryFileName);

                        TimeExtractionMode = CacheExtractionModes.PrimaryFileInfo;

                        return true;
                    }
                    catch (Exception) { }
                }
                if (File.Exists(BackupFileName))
                {
                    hasAnyFiles = true;

                    try
                    {
                        creationTimeUtc   = File.GetCreationTimeUtc(BackupFileName);
                        lastModifiedUtc   = File.GetLastWriteTimeUtc(BackupFileName);

                        TimeExtractionMode = CacheExtractionModes.BackupFileInfo;

                        return true;
                    }
                    catch (Exception) { }
                }
                // Files exist but their times could not be read, so file information is turned off
                // for the whole TIndex/TData cache and later reads go straight to the header. If
                // no file exists, the setting is left alone.
                if (hasAnyFiles) Cache<TIndex, TData>.UseFileInformation = false;
            }

            FileStream stream = null;

            if (File.Exists(PrimaryFileName))
            {
                lock (this)
                {
                    try
                    {
                        stream = File.Open(PrimaryFileName, FileMode.Open, FileAccess.Read);

                        byte[] buffer = new byte[16];
                        int position = 0;
                        while (position < buffer.Length) position += stream.Read(buffer, position, buffer.Length - position);
                        stream.Close();

                        long[] temporaryBuffer = new long[2];
                        // BlockCopy reinterprets the raw bytes in machine byte order, which
                        // mirrors how Update writes them. Bytes 0 to 7 become the creation ticks
                        // and bytes 8 to 15 the last-modified ticks.
                        Buffer.BlockCopy(buffer, 0, temporaryBuffer, 0, buffer.Length);

                        creationTimeUtc   = new DateTime(temporaryBuffer[0]);
                        lastModifiedUtc   = new DateTime(temporaryBuffer[1]);

                        TimeExtractionMode = CacheExtractionModes.PrimaryFileContents;

                        return true;
                    }
                    catch (Exception)
                    {
                        // A failed read here falls through to the backup file.
                        if (stream != null) stream.Close();
                    }
                }
            }
            if (File.Exists(BackupFileName))
            {
                lock (this)
                {
                    try
                    {
                        stream = File.Open(BackupFileName, FileMode.Open, FileAccess.Read);

                        byte[] buffer = new byte[16];
                        int position  = 0;
                        while (position < buffer.Length) position += stream.Read(buffer, position, buffer.Length - position);
                        stream.Close();

                        long[] temporaryBuffer = new long[2];
                        Buffer.BlockCopy(buffer, 0, temporaryBuffer, 0, buffer.Length);

                        creationTimeUtc   = new DateTime(temporaryBuffer[0]);
                        lastModifiedUtc   = new DateTime(temporaryBuffer[1]);

                        TimeExtractionMode = CacheExtractionModes.BackupFileContents;

                        return true;
                    }
                    catch (Exception)
                    {
                        if (stream != null) stream.Close();
                    }
                }
            }

            // Both sources failed. The cached time fields and the mode are left as they were.
            if (Framework.LogEnabled) Log<Cache<TIndex, TData>>.Information("Could not retrive entry's information", "Entry: " + Index, "Primary file: " + PrimaryFileName, "Backup file: " + BackupFileName);

            return false;
        }
        #endregion
        #region     Inner Tasks

        public bool Update(TData value, DateTime lastModifiedUtc)
        {
            // A creation failure is only logged, and the recheck below decides whether to go on.
            if (!Directory.Exists(Cache<TIndex, TData>.CacheDirectory))
            {
                try
                {
                    Directory.CreateDirectory(Cache<TIndex, TData>.CacheDirectory);
                }
                catch (Exception ex)
                {
                    if (Framework.LogEnabled) Log<Cache<TIndex, TData>>.Error("Could not create cache directory", "Error: " + ex.Message, ex.StackTrace);
                }
            }
            if (!Directory.Exists(Cache<TIndex, TData>.CacheDirectory)) return false;

            bool   result = false;
            bool   modifyFileTime = false;

            lock (this)
            {
                // The double caching setting is read on every update, so changing it affects the
                // next write.
                string[] fileNames = Cache<TIndex, TData>.DoubleCaching ? new string[] { PrimaryFileName, BackupFileName } : new string[] { PrimaryFileName };

                DateTime creationTimeUtc;
                // The existing creation time is kept when it can be read. Otherwise this is
                // treated as a new entry. For example, a first update at 10:00 stores 10:00 for
                // both times and reports Create, and a later update at 10:05 keeps creation at
                // 10:00 and reports Update.
                if (!TryRetriveCreationTimeUtc(out creationTimeUtc))
                {
                    creationTimeUtc = lastModifiedUtc;
                    modifyFileTime  = true;
                }

                byte[] silentFileBuffer = new byte[16];
                // Builds the 16-byte header as creation ticks followed by last-modified ticks, the
                // layout ExtractTimeInformation reads back.
                Buffer.BlockCopy(new long[] { creationTimeUtc.Ticks, lastModifiedUtc.Ticks }, 0, silentFileBuffer, 0, silentFileBuffer.Length);

                foreach (string fileName in fileNames)
                {
                    FileStream stream = null;

                    try
                    {
                        stream = File.Open(fileName, FileMode.Create, FileAccess.Write);

                        stream.Write(silentFileBuffer, 0, silentFileBuffer.Length);
                        // A null value produces a header-only file, which TryRetriveData later
                        // reads as a stored null.
                        if (value != null) Cache<TIndex, TData>.Serializer.SerializeWithLengthPrefix(stream, value);
                        stream.Close();

                        try
                        {
                            // File times are set to match the header so both extraction modes
                            // report the same values.
                            File.SetCreationTimeUtc(fileName, creationTimeUtc);
                            File.SetLastWriteTimeUtc(fileName, lastModifiedUtc);
                        }
                        catch (Exception ex)
                        {
                            if (Framework.LogEnabled) Log<Cache<TIndex, TData>>.Error("Could not modify file's time", "Entry: " + Index, "File: " + fileName, "Error: " + ex.Message, ex.StackTrace);
                            // A single failure here switches the whole cache type to reading times
                            // from file contents.
                            Cache<TIndex, TData>.UseFileInformation = false;
                        }

                        // Becomes true once any one file is written, so with double caching a
                        // failed primary and a good backup still count as success.
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        if (Framework.LogEnabled) Log<Cache<TIndex, TData>>.Error("Could not update cache", "Entry: " + Index, "File: " + fileName, "Error: " + ex.Message, ex.StackTrace);
                        if (stream != null) stream.Close();
                    }
                }

                if (result)
                {
                    if (value == null)
                    {
                        // A null reference marks a stored null, so later reads return it without
                        // touching the disk.
                        DataReference = null;
                    }
                    else
                    {
                        if (DataReference == null) DataReference = new WeakReference(null);
                        DataReference.Target = value;
                    }

                    // TimeExtractionMode is not changed here. If it is still Unknown, the next
                    // time read goes back to disk.
                    this.creationTimeUtc   = creationTimeUtc;
                    this.lastModifiedUtc   = lastModifiedUtc;

                    Cache<TIndex, TData>.LastEntryModifiedUtc = lastModifiedUtc;

                    // Takes the index out of the owning cache's deleting set, which Delete adds it
                    // to.
                    lock (Cache<TIndex, TData>.DeletingIndexes)
                    {
                        Cache<TIndex, TData>.DeletingIndexes.Remove(Index);
                    }

                    EntryModified?.Invoke(this, modifyFileTime ? CacheEntryActions.Create : CacheEntryActions.Update);
                }
            }

            return result;
        }

        public bool Update(TData value)
        {
            return Update(value, DateTime.UtcNow);
        }

        public bool Delete(DateTime actionTimeUtc)
        {
            lock (this)
            {
                // With no files there is nothing to delete, so this returns success with no event
                // and no change to the deleting set.
                if (DeletedOrNotInitialized) return true;
                try
                {
                    // If the primary file is deleted and the backup deletion throws, the method
                    // returns false with only the primary removed.
                    if (File.Exists(PrimaryFileName)) File.Delete(PrimaryFileName);
                    if (File.Exists(BackupFileName)) File.Delete(BackupFileName);
                    // The data and times in memory go with its files, so that a deleted entry, which
                    // stays in the map while it is referenced, reads as missing rather than as its old
                    // data, and a later update creates it anew.
                    if (DataReference != null) DataReference.Target = null;
                    TimeExtractionMode = CacheExtractionModes.Unknown;

                    lock (Cache<TIndex, TData>.DeletingIndexes)
                    {
                        // The index stays in the owning cache's deleting set until an Update
                        // removes it.
                        Cache<TIndex, TData>.DeletingIndexes.Add(Index);
                    }

                    // Records the caller-supplied time; the parameterless overload passes the
                    // current UTC time.
                    Cache<TIndex, TData>.LastEntryModifiedUtc = actionTimeUtc;

                    EntryModified?.Invoke(this, CacheEntryActions.Delete);

                    return true;
                }
                catch (Exception) { return false; }
            }
        }

        public bool Delete()
        {
            return Delete(DateTime.UtcNow);
        }

        public bool TryRetriveData(out TData data)
        {
            lock (this)
            {
                object tempData = DataReference?.Target;

                // Returns without disk access when the value is still alive or is a known stored
                // null.
                if (tempData != null || DataReference == null)
                {
                    data = (TData) tempData;

                    return true;
                }

                FileStream stream;
                if (File.Exists(PrimaryFileName))
                {
                    stream = null;
                    try
                    {
                        stream = File.Open(PrimaryFileName, FileMode.Open, FileAccess.Read);
                        // On a freshly opened stream this moves past the 16-byte header to offset
                        // 16.
                        stream.Seek(16, SeekOrigin.Current);
                        // Requires at least two bytes after the header. A header-only file of
                        // length 16 fails the check because 17 is not less than 16, and is read as
                        // a stored null.
                        if (stream.Position + 1 < stream.Length)
                        {
                            if (DataReference == null) DataReference = new WeakReference(null);
                            DataReference.Target = tempData = Cache<TIndex, TData>.Serializer.DeserializeWithLengthPrefix<TData>(stream);
                        }
                        else
                        {
                            DataReference = null;
                        }

                        DataExtractionMode = CacheExtractionModes.PrimaryFileContents;
                        data = (TData) tempData;
                        stream.Close();

                        return true;
                    }
                    catch (Exception) { if (stream != null) stream.Close(); }
                }

                // The backup is used only when the primary file is missing or could not be read or
                // deserialized.
                if (File.Exists(BackupFileName))
                {
                    stream = null;
                    try
                    {
                        stream = File.Open(BackupFileName, FileMode.Open, FileAccess.Read);
                        stream.Seek(16, SeekOrigin.Current);
                        if (stream.Position + 1 < stream.Length)
                        {
                            if (DataReference == null) DataReference = new WeakReference(null);
                            DataReference.Target = tempData = Cache<TIndex, TData>.Serializer.DeserializeWithLengthPrefix<TData>(stream);
                        }
                        else
                        {
                            DataReference = null;
                        }

                        DataExtractionMode = CacheExtractionModes.BackupFileContents;
                        data = (TData) tempData;
                        stream.Close();

                        return true;
                    }
                    catch (Exception) { if (stream != null) stream.Close(); }
                }

                if (Framework.LogEnabled) Log<Cache<TIndex, TData>>.Warning("Could not retrive entry's data", "Entry: " + Index, "Primary file: " + PrimaryFileName, "Backup file: " + BackupFileName);

                data = default(TData);
                return false;
            }
        }
        
        public bool TryRetriveCreationTimeUtc(out DateTime time)
        {
			lock (this)
            {
				if (!ExtractTimeInformation())
                {
					// On failure this still gives the current time, so callers must check the
					// result, as Update does to detect a new entry.
					time = DateTime.UtcNow;

					return false;
				}
				
				time = creationTimeUtc.Value;

				return true;
			}
		}
		
        public bool TryRetriveLastModifiedUtc(out DateTime time)
        {
			lock (this)
            {
				if (!ExtractTimeInformation())
                {
					time = DateTime.UtcNow;

					return false;
				}
				
				time = lastModifiedUtc.Value;

				return true;
			}
		}
        public override string ToString()
        {
            TData data;

            // Returns an empty string when the data cannot be read or is null.
            return TryRetriveData(out data) ? data?.ToString() ?? "" : "";
        }
    #endregion
    }
}
