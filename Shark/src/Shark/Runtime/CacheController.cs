/*
 * Declares the controller's shared state and settings. This covers the mark-to-slot map and slot
 * counter used by allocation, the serializer given to caches, the root cache directory, and the
 * events through which caches react to clearing and maintenance. The default settings are
 * persisted through StoredStates under fixed keys. Reading one returns the stated fallback when
 * nothing has been stored. The class cannot be instantiated, and all its members are static.
 */
using Shark.Runtime.Serialization;
using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Shark.Runtime
{
    [GUISupport("Runtime Utilities", "Global Cache Controller", "Controls all caches")]
    public partial class CacheController
    {
        /// <summary>
        /// Every access shown locks on this dictionary itself.
        /// </summary>
        private static Dictionary<string, ulong> _Caches                   = new Dictionary<string, ulong>();
        /// <summary>
        /// Holds the highest slot number seen on disk or handed out. The next allocation uses this
        /// value plus one.
        /// </summary>
        private static ulong                     _CurrentFileIndex         = 0;
        /// <summary>
        /// This is a separate instance from Serializer.Default, so setting one does not change the
        /// other.
        /// </summary>
        private static Serializer                _DefaultSerializer        = new ProtoBufSerializer();

        /// <summary>Gets the cache directory containing all cached data</summary>
        public static string CacheDirectory { get { return Path.Combine(Framework.DataDirectory, "cache"); } }

        /// <summary>Gets the time of last cleanup action</summary>
        internal static DateTime? LastCleanupActionTime { get; private set; }
        
        /// <summary>
        /// Raised by ClearAll with the action time it was given.
        /// </summary>
        internal static event Action<DateTime> Cleanup;
        internal static event Action RemoveUnusedEntries;
        internal static event Action RemoveDeletedEntryFiles;

        /// <summary>
        /// The private constructor keeps the class static-only.
        /// </summary>
        private CacheController()
        {
        }

        [GUISupport("Settings", "Double caching by default", "Indicates whether caches should duplicate its data to prevent file corruption by default. Changing of this property only affects not accessed caches. To change this property of accessed cache change 'Double caching' property in its configurator instead")]
        public static bool DoubleCachingByDefault
        {
            // Stored under "double-caching" and reads as false when unset.
            get { return StoredStates.GetBool<CacheController>("double-caching", false); }
            set { StoredStates.Set<CacheController>("double-caching", value); }
        }

        [GUISupport("Settings", "Use file information by default", "Indicates whether caches should retrive time information of cached data from file's information instead of written content by default. Changing of this property only affects not accessed caches. To change this property of accessed cache change 'Use file information' property in its configurator instead")]
        public static bool UseFileInformationByDefault
        {
            // Stored under "use-file-info" and reads as true when unset.
            get { return StoredStates.GetBool<CacheController>("use-file-info", true); }
            set { StoredStates.Set<CacheController>("use-file-info", value); }
        }

        [GUISupport("Settings", "Unused entry expiration time by default", "Time to keep not accessed entries of caches in storage by default. If this property is set to '0' entries will be kept forever. Changing of this property only affects not accessed caches. To change this property of accessed cache change 'Unused entry expiration time' property in its configurator instead")]
        public static TimeSpan UnusedEntryExpirationTimeByDefault
        {
            // Stored under "entry-expiration" and reads as TimeSpan.Zero when unset.
            get { return StoredStates.GetTimeSpan<CacheController>("entry-expiration", TimeSpan.Zero); }
            set { StoredStates.Set<CacheController>("entry-expiration", value); }
        }

        /// <summary>Gets or sets the default serializer for all accessed caches</summary>
        public static Serializer DefaultSerializer
        {
            get { return _DefaultSerializer; }
            set
            {
                // Null is ignored. So is a new instance of the same runtime type as the current
                // one, which means a differently configured serializer of the same class never
                // replaces it and nothing is logged.
                if (value != null && value.GetType() != _DefaultSerializer.GetType())
                {
                    if (Framework.LogEnabled) Log<CacheController>.Information("Default serializer is changed", "Old: " + _DefaultSerializer.GetType().GetFriendlyName(true), "New: " + value.GetType().GetFriendlyName(true));

                    _DefaultSerializer = value;
                }
            }
        }

        [GUISupport("Information", "Number of accessed caches", "Number of accessed caches by current application")]
        public static int AccessedCacheCount
        {
            get
            {
                // Counts every mark in the map, including those loaded from index files at
                // startup, not only those allocated in this run.
                lock (_Caches) return _Caches.Count;
            }
        }
    }
}
