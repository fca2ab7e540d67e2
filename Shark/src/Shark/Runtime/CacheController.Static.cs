/*
 * Keeps a process-wide map from a text mark, built from a cache's index and data types, to a
 * numbered storage slot on disk, and raises the cache-wide maintenance events. The static
 * constructor runs once before first use. It ensures the cache directory exists, rebuilds the map
 * from each "N.i" index file whose sibling "N" directory exists, and moves the slot counter to the
 * highest number seen. Allocate then hands out the next number under the same lock on _Caches. Two
 * background tasks raise RemoveUnusedEntries and RemoveDeletedEntryFiles, and ClearAll raises
 * Cleanup.
 */
using Shark.Utilities;
using System;
using System.IO;
using System.Threading;

namespace Shark.Runtime
{
    public partial class CacheController
    {
        /// <summary>
        /// Static field initializers run before this body, so _Caches and _CurrentFileIndex already
        /// hold their initial values here.
        /// </summary>
        static CacheController()
        {
            if (!Directory.Exists(CacheDirectory))
            {
                try
                {
                    Directory.CreateDirectory(CacheDirectory);
                }
                catch (Exception)
                {
                    // The failure is only logged. The index scan below then finds nothing, and the
                    // map starts empty.
                    if (Framework.LogEnabled) Log<CacheController>.Error("Could not create cache directory");
                }
            }

            lock (_Caches)
            {
                string[] indexFiles = new string[0];

                try
                {
                    indexFiles = Directory.GetFiles(CacheDirectory, "*.i");
                }
                catch (Exception)
                {
                    if (Framework.LogEnabled) Log<CacheController>.Error("Could not load cache indexes");
                }

                foreach (string indexFile in indexFiles)
                {
                    // Strips the ".i" extension, so "cache/7.i" gives "cache/7", the slot's data
                    // directory.
                    string dataFile = indexFile.Substring(0, indexFile.Length - 2);

                    try
                    {
                        if (!Directory.Exists(dataFile))
                        {
                            // An index with no data directory is removed, and its number does not
                            // raise the counter.
                            File.Delete(indexFile);
                            continue;
                        }

                        ulong fileName;

                        // Index files whose name is not a plain unsigned number, such as "abc.i",
                        // are skipped and left on disk.
                        if (!ulong.TryParse(Path.GetFileNameWithoutExtension(indexFile), out fileName)) continue;

                        // Moves the counter past every index found, even when a later duplicate
                        // mark loses or the file cannot be read. This keeps new allocations from
                        // reusing a number already on disk.
                        _CurrentFileIndex = Math.Max(_CurrentFileIndex, fileName);

                        string mark = File.ReadAllText(indexFile);

                        // When several files hold the same mark, the first one enumerated keeps
                        // the map entry, and the others stay on disk unused.
                        if (!_Caches.ContainsKey(mark)) _Caches[mark] = fileName;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // The tasks start only after the map is fully loaded.
            Parallel.Start(_RemoveUnusedEntriesTask, null, true);
            Parallel.Start(_RemoveDeletedEntryFilesTask, null, true);
        }

        private static void _RemoveDeletedEntryFilesTask(object state)
        {
            RemoveDeletedEntryFiles?.Invoke();

            // Joining the current thread can never succeed, so this only blocks for 100 ms after
            // the event is raised.
            Thread.CurrentThread.Join(100);
        }

        private static void _RemoveUnusedEntriesTask(object state)
        {
            RemoveUnusedEntries?.Invoke();

            Thread.CurrentThread.Join(1000);
        }

        /// <summary>
        /// Allocates a new cache index for the specified index and data types
        /// </summary>
        /// <typeparam name="TIndex">Type of cache's indexes</typeparam>
        /// <typeparam name="TData">Type of cache's data</typeparam>
        /// <returns>Returns a new cache index for the specified index and data types</returns>
        internal static ulong Allocate<TIndex, TData>()
        {
            // AssemblyQualifiedName includes the assembly name and version, so the same type from
            // another assembly version gets a different mark and a different slot.
            string mark = "index:{" + typeof(TIndex).AssemblyQualifiedName + "}" + ", data:{" + typeof(TData).AssemblyQualifiedName + "}";

            lock (_Caches)
            {
                if (!_Caches.ContainsKey(mark))
                {
                    try
                    {
                        // The index file is written before the map and counter change, so a failed
                        // write leaves both untouched. For example, with the counter at 7, this
                        // writes "8.i", maps the mark to 8 and moves the counter to 8.
                        File.WriteAllText(Path.Combine(CacheDirectory, (_CurrentFileIndex + 1) + ".i"), mark);

                        _Caches[mark] = _CurrentFileIndex + 1;
                        _CurrentFileIndex++;
                    }
                    catch (Exception)
                    {
                        if (Framework.LogEnabled) Log<CacheController>.Error("Could not allocate index for cache", "Index: " + typeof(TIndex).GetFriendlyName(true), "Data: " + typeof(TData).GetFriendlyName(true));

                        // A successful allocation returns the counter plus one, which is at least
                        // 1, so 0 signals failure.
                        return 0;
                    }
                }

                return _Caches[mark];
            }
        }

        /// <summary>Clears all caches</summary>
        public static void ClearAll(DateTime actionTimeUtc)
        {
            // The time is recorded before any Cleanup handler runs.
            LastCleanupActionTime = actionTimeUtc;

            Cleanup?.Invoke(actionTimeUtc);
        }

        /// <summary>Clears all caches</summary>
        public static void ClearAll()
        {
            // Uses DateTime.MinValue as the action time.
            ClearAll(DateTime.MinValue);
        }
    }
}
