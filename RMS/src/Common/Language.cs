/*
 * Key-to-text lookup table shared by the whole process: Mount loads a set of translations, Get
 * reads one key or many with a fallback, and All hands out a snapshot. Every read and swap of the
 * shared dictionary happens under one lock.
 */
using System.Collections.Generic;

namespace RMS.Common
{
    public static class Language
    {
        private static Dictionary<string, string> Data = new Dictionary<string, string>();
        private static object Locker = new object();

        public static void Mount(Dictionary<string, string> dictionary)
        {
            lock (Locker)
            {
                // Null empties the current table; otherwise a copy is taken, so later edits to the
                // caller's dictionary don't show here.
                if (dictionary == null)
                    Data.Clear();
                else
                    Data = new Dictionary<string, string>(dictionary);
            }
        }

        public static string Get(string key, string onFailed = "")
        {
            lock (Locker)
            {
                return Data.ContainsKey(key) ? Data[key] : onFailed;
            }
        }

        /// <summary>
        /// Each missing key comes back as itself, e.g. {"Save"} with no entry yields {"Save"}; each
        /// lookup locks separately, so a Mount between two lookups can mix tables.
        /// </summary>
        public static string[] Get(string[] keys)
        {
            var result = new string[keys.Length];

            for (var i = 0; i < result.Length; i++)
                result[i] = Get(keys[i], keys[i]);

            return result;
        }

        public static Dictionary<string, string> All
        {
            get 
            { 
                lock(Locker)
                    return new Dictionary<string, string>(Data);
            }
        }
    }
}
