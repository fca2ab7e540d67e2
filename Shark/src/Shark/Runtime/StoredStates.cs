/*
 * Keeps small named values per type in memory and mirrors them to a file named states, opened
 * relative to the process's current directory. A key joins a type's assembly-qualified name, ':'
 * and a name. The object-owner overloads use the owner's runtime type, so all instances of one
 * class share the same entries. Typed getters and setters convert values to byte arrays and route
 * them through Get and Set, and every change rewrites the whole file, rolling the in-memory entry
 * back when that write fails. Locking the dictionary itself serializes all access to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Shark.Utilities;

namespace Shark.Runtime
{
    public static class StoredStates
    {
        /// <summary>
        /// Joins type and name in keys and splits the key from the value in file lines; ':' is not
        /// a Base64 character, so encoded fields never contain it.
        /// </summary>
        private const char SEPERATOR = ':';

        /// <summary>
        /// Maps each composed key to its raw bytes; created once in the static constructor and also
        /// used as the lock object.
        /// </summary>
        private static Dictionary<string, byte[]> _States;

        /// <summary>
        /// Loads the file once, on first use of the class. A missing or unreadable file leaves
        /// IsLoaded false and logs the reason, but the class still works and later writes create
        /// the file.
        /// </summary>
        static StoredStates()
        {
            _States = new Dictionary<string, byte[]>();
            lock (_States)
            {
                if (File.Exists("states"))
                {
                    try
                    {
                        string[] tmpLines = File.ReadAllLines("states");
                        foreach (string line in tmpLines)
                        {
                            // Each line is the Base64 of the UTF-8 key, then ':', then the Base64
                            // of the value; for example, key "A" with value {1} is written as
                            // QQ==:AQ==.
                            string[] tmpItems = line.Split(SEPERATOR);

                            // Lines without exactly one separator, or with an empty key field, are
                            // skipped; a later line with the same key overwrites an earlier one.
                            if (tmpItems.Length == 2 && !String.IsNullOrEmpty(tmpItems[0]))
                                _States[Encoding.UTF8.GetString(Convert.FromBase64String(tmpItems[0]))] = Convert.FromBase64String(tmpItems[1]);
                        }

                        IsLoaded = true;
                        Log.Write(typeof(StoredStates), LogType.Information, "States are loaded");
                    }
                    catch (Exception)
                    {
                        // Invalid Base64 or a read error lands here; entries parsed before the bad
                        // line stay in the dictionary even though IsLoaded is false.
                        IsLoaded = false;
                        Log.Write(typeof(StoredStates), LogType.Error, "Failed to load states");
                    }
                }
                else
                {
                    IsLoaded = false;
                    Log.Write(typeof(StoredStates), LogType.Warning, "File not found");
                }
            }
        }

        /// <summary>
        /// True only when the file existed and every line was processed without an exception;
        /// nothing in this class checks it before reading or writing.
        /// </summary>
        public static bool IsLoaded { get; private set; }

        /// <summary>
        /// Serializes the whole dictionary and overwrites the file, returning false instead of
        /// throwing when the write fails; callers use that result to roll back their change.
        /// </summary>
        private static bool _Update()
        {
            lock (_States)
            {
                string tmpLines = "";
                foreach (KeyValuePair<string, byte[]> item in _States)
                {
                    tmpLines += Convert.ToBase64String(Encoding.UTF8.GetBytes(item.Key)) + SEPERATOR + Convert.ToBase64String(item.Value) + "\n";
                }

                try
                {
                    // The final newline is cut off, and an empty dictionary writes an empty file
                    // rather than removing it.
                    File.WriteAllText("states", tmpLines.Length > 0 ? tmpLines.Substring(0, tmpLines.Length - 1) : "");
                    Log.Write(typeof(StoredStates), LogType.Information, "States are saved");
                    return true;
                }
                catch (Exception)
                {
                    Log.Write(typeof(StoredStates), LogType.Error, "States are not saved");
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads the first size bytes of a stored entry as one V in the machine's byte order.
        /// Longer entries are read only up to size, while shorter or missing ones give onFailed;
        /// for example, GetInt32 over a 2-byte entry returns onFailed. Buffer.BlockCopy accepts
        /// only arrays of primitive types, so V must be one, such as int or double.
        /// </summary>
        private static V _Get<V>(Type type, string name, int size, V onFailed)
        {
            byte[] tmpBuffer = Get(type, name);
            if (tmpBuffer == null || tmpBuffer.Length < size)
                return onFailed;

            // The array starts with onFailed only to give BlockCopy a one-element target; the copy
            // then overwrites that value.
            V[] tmpValue = {onFailed};
            Buffer.BlockCopy(tmpBuffer, 0, tmpValue, 0, size);
            return tmpValue[0];
        }

        /// <summary>
        /// Packs value into size bytes, where each caller passes the size of the value it packs,
        /// and saves them through Set, which also provides the rollback.
        /// </summary>
        private static bool _Set<V>(Type type, string name, int size, V value)
        {
            byte[] tmpBuffer = new byte[size];
            Buffer.BlockCopy(new[] {value}, 0, tmpBuffer, 0, size);
            return Set(type, name, tmpBuffer);
        }

        /// <summary>
        /// Removing an absent key returns true without touching the file. If the removal cannot be
        /// saved, the old bytes are put back and false is returned, so memory matches the file.
        /// Unlike Get, this method needs a non-null type.
        /// </summary>
        public static bool Delete(Type type, string name)
        {
            name = type.AssemblyQualifiedName + SEPERATOR + name;
            lock (_States)
            {
                if (!_States.ContainsKey(name))
                    return true;

                byte[] tmpOldState = _States[name];
                if (_States.Remove(name))
                {
                    if (_Update())
                    {
                        return true;
                    }

                    _States[name] = tmpOldState;
                }
                return false;
            }
        }

        public static bool Delete<T>(string name)
        {
            return Delete(typeof (T), name);
        }

        /// <summary>
        /// Keyed by the owner's runtime type, not by the instance, so two objects of one class
        /// delete the same entry.
        /// </summary>
        public static bool Delete(this object owner, string name)
        {
            return Delete(owner?.GetType(), name);
        }

        /// <summary>
        /// Returns the stored array itself, or null when the key is absent; a null type gives the
        /// key ':' followed by name.
        /// </summary>
        public static byte[] Get(Type type, string name)
        {
            name = type?.AssemblyQualifiedName + SEPERATOR + name;
            lock (_States)
            {
                return _States.ContainsKey(name) ? _States[name] : null;
            }
        }

        public static byte[] Get(this object owner, string name)
        {
            return Get(owner?.GetType(), name);
        }

        public static byte[] Get<T>(string name)
        {
            return Get(typeof (T), name);
        }

        /// <summary>
        /// Decodes the entry as UTF-8, returning onFailed for a missing entry or one the decoder
        /// rejects.
        /// </summary>
        public static string GetString(Type type, string name, string onFailed = null)
        {
            byte[] stateBuffer = Get(type, name);
            if (stateBuffer == null)
                return onFailed;

            try
            {
                return Encoding.UTF8.GetString(stateBuffer);
            }
            catch (DecoderFallbackException)
            {
                return onFailed;
            }
        }

        public static string GetString<T>(string name, string onFailed = null)
        {
            return GetString(typeof (T), name, onFailed);
        }

        public static string GetString(this object owner, string name, string onFailed = null)
        {
            return GetString(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Only a first byte equal to 1 reads as true, so a stored 0 or 2 gives false. A missing
        /// entry turns onFailed into 1 or 0 and compares that, which returns onFailed.
        /// </summary>
        public static bool GetBool(Type type, string name, bool onFailed = false)
        {
            return (Get(type, name)?[0] ?? (onFailed ? 1 : 0)) == 1;
        }

        public static bool GetBool<T>(string name, bool onFailed = false)
        {
            return GetBool(typeof (T), name, onFailed);
        }

        public static bool GetBool(this object owner, string name, bool onFailed = false)
        {
            return GetBool(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Returns only the first byte of the entry, so an entry written as an int yields just its
        /// first byte; a missing entry gives onFailed.
        /// </summary>
        public static byte GetByte(Type type, string name, byte onFailed = 0)
        {
            return Get(type, name)?[0] ?? onFailed;
        }

        public static byte GetByte<T>(string name, byte onFailed = 0)
        {
            return GetByte(typeof (T), name, onFailed);
        }

        public static byte GetByte(this object owner, string name, byte onFailed = 0)
        {
            return GetByte(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// The integer and floating getters share _Get, so each needs an entry of at least its own
        /// size: 4 bytes for int, uint and float, and 8 for long, ulong and double. GetInt32 over
        /// an 8-byte long entry reads only its first 4 bytes.
        /// </summary>
        public static int GetInt32(Type type, string name, int onFailed = 0)
        {
            return _Get(type, name, sizeof(int), onFailed);
        }

        public static int GetInt32<T>(string name, int onFailed = 0)
        {
            return GetInt32(typeof (T), name, onFailed);
        }

        public static int GetInt32(this object owner, string name, int onFailed = 0)
        {
            return GetInt32(owner?.GetType(), name, onFailed);
        }

        public static uint GetUInt32(Type type, string name, uint onFailed = 0)
        {
            return _Get(type, name, sizeof(uint), onFailed);
        }

        public static uint GetUInt32<T>(string name, uint onFailed = 0)
        {
            return GetUInt32(typeof (T), name, onFailed);
        }

        public static uint GetUInt32(this object owner, string name, uint onFailed = 0)
        {
            return GetUInt32(owner?.GetType(), name, onFailed);
        }

        public static long GetInt64(Type type, string name, long onFailed = 0)
        {
            return _Get(type, name, sizeof(long), onFailed);
        }

        public static long GetInt64<T>(string name, long onFailed = 0)
        {
            return GetInt64(typeof (T), name, onFailed);
        }

        public static long GetInt64(this object owner, string name, long onFailed = 0)
        {
            return GetInt64(owner?.GetType(), name, onFailed);
        }

        public static ulong GetUInt64(Type type, string name, ulong onFailed = 0)
        {
            return _Get(type, name, sizeof(ulong), onFailed);
        }

        public static ulong GetUInt64<T>(string name, ulong onFailed = 0)
        {
            return GetUInt64(typeof(T), name, onFailed);
        }

        public static ulong GetUInt64(this object owner, string name, ulong onFailed = 0)
        {
            return GetUInt64(owner?.GetType(), name, onFailed);
        }

        public static float GetSingle(Type type, string name, float onFailed = 0)
        {
            return _Get(type, name, sizeof(float), onFailed);
        }

        public static float GetSingle<T>(string name, float onFailed = 0)
        {
            return GetSingle(typeof (T), name, onFailed);
        }

        public static float GetSingle(this object owner, string name, float onFailed = 0)
        {
            return GetSingle(owner?.GetType(), name, onFailed);
        }

        public static double GetDouble(Type type, string name, double onFailed = 0)
        {
            return _Get(type, name, sizeof(double), onFailed);
        }

        public static double GetDouble<T>(string name, double onFailed = 0)
        {
            return GetDouble(typeof (T), name, onFailed);
        }

        public static double GetDouble(this object owner, string name, double onFailed = 0)
        {
            return GetDouble(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Reads 16 bytes as the four ints that decimal.GetBits produces, which is the layout the
        /// decimal Set overload writes.
        /// </summary>
        public static decimal GetDecimal(Type type, string name, decimal onFailed = 0)
        {
            byte[] tmpBuffer = Get(type, name);
            if (tmpBuffer == null || tmpBuffer.Length < sizeof(decimal))
                return onFailed;

            int[] tmpBits = new int[4];
            Buffer.BlockCopy(tmpBuffer, 0, tmpBits, 0, sizeof(decimal));
            try
            {
                // The decimal constructor rejects bit patterns with an out-of-range scale or
                // reserved bits set; that case returns onFailed instead of throwing.
                return new decimal(tmpBits);
            }
            catch (ArgumentException)
            {
                return onFailed;
            }
        }

        public static decimal GetDecimal<T>(string name, decimal onFailed = 0)
        {
            return GetDecimal(typeof (T), name, onFailed);
        }

        public static decimal GetDecimal(this object owner, string name, decimal onFailed = 0)
        {
            return GetDecimal(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Only the 8-byte tick count is stored, so the DateTimeKind is not kept and comes back as
        /// Unspecified; a missing entry returns a DateTime with onFailed's ticks.
        /// </summary>
        public static DateTime GetDateTime(Type type, string name, DateTime onFailed = new DateTime())
        {
            return new DateTime(GetInt64(type, name, onFailed.Ticks));
        }

        public static DateTime GetDateTime<T>(string name, DateTime onFailed = new DateTime())
        {
            return GetDateTime(typeof(T), name, onFailed);
        }

        public static DateTime GetDateTime(this object owner, string name, DateTime onFailed = new DateTime())
        {
            return GetDateTime(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Uses the same tick encoding as GetDateTime, so a TimeSpan written with Set reads back
        /// unchanged, and each getter can read the other's entries as raw ticks.
        /// </summary>
        public static TimeSpan GetTimeSpan(Type type, string name, TimeSpan onFailed = new TimeSpan())
        {
            return new TimeSpan(GetInt64(type, name, onFailed.Ticks));
        }

        public static TimeSpan GetTimeSpan<T>(string name, TimeSpan onFailed = new TimeSpan())
        {
            return GetTimeSpan(typeof(T), name, onFailed);
        }

        public static TimeSpan GetTimeSpan(this object owner, string name, TimeSpan onFailed = new TimeSpan())
        {
            return GetTimeSpan(owner?.GetType(), name, onFailed);
        }

        /// <summary>
        /// Central writer. A null array is refused with false and no change. Otherwise the array is
        /// stored as given and the file is rewritten; on a failed save, the previous bytes are
        /// restored or a new key is removed again. The type must not be null.
        /// </summary>
        public static bool Set(Type type, string name, params byte[] value)
        {
            if (value == null)
                return false;

            name = type.AssemblyQualifiedName + SEPERATOR + name;
            lock (_States)
            {
                byte[] tmpOldState = _States.ContainsKey(name) ? _States[name] : null;
                _States[name] = value;
                if (_Update())
                {
                    return true;
                }
                if (tmpOldState == null)
                {
                    _States.Remove(name);
                }
                else
                {
                    _States[name] = tmpOldState;
                }
                return false;
            }
        }

        /// <summary>
        /// A null string deletes the entry instead of storing it, so a later GetString for that
        /// name returns onFailed.
        /// </summary>
        public static bool Set(Type type, string name, string value)
        {
            if (value == null)
                return Delete(type, name);

            try
            {
                return Set(type, name, Encoding.UTF8.GetBytes(value));
            }
            catch (EncoderFallbackException)
            {
                return false;
            }
        }

        public static bool Set<T>(string name, string value)
        {
            return Set(typeof (T), name, value);
        }

        /// <summary>
        /// The owner overloads are chosen by the static type of value, so owner.Set("n", 5) stores
        /// 4 bytes while owner.Set("n", 5L) stores 8.
        /// </summary>
        public static bool Set(this object owner, string name, string value)
        {
            return Set(owner?.GetType(), name, value);
        }

        /// <summary>
        /// Resolves to the params byte[] overload with a single byte, 1 or 0, which is the byte
        /// GetBool and GetByte read.
        /// </summary>
        public static bool Set(Type type, string name, bool value)
        {
            return Set(type, name, (byte) (value ? 1 : 0));
        }

        public static bool Set<T>(string name, bool value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(Type type, string name, int value)
        {
            return _Set(type, name, sizeof(int), value);
        }

        public static bool Set<T>(string name, int value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, int value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, uint value)
        {
            return _Set(type, name, sizeof(uint), value);
        }

        public static bool Set<T>(string name, uint value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, uint value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, long value)
        {
            return _Set(type, name, sizeof(long), value);
        }

        public static bool Set<T>(string name, long value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, long value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, ulong value)
        {
            return _Set(type, name, sizeof(ulong), value);
        }

        public static bool Set<T>(string name, ulong value)
        {
            return Set(typeof(T), name, value);
        }

        public static bool Set(this object owner, string name, ulong value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, float value)
        {
            return _Set(type, name, sizeof(float), value);
        }

        public static bool Set<T>(string name, float value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, float value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, double value)
        {
            return _Set(type, name, sizeof(double), value);
        }

        public static bool Set<T>(string name, double value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, double value)
        {
            return Set(owner?.GetType(), name, value);
        }

        /// <summary>
        /// Writes the 16 bytes from decimal.GetBits, so sign and scale survive; for example, 1.50m
        /// reads back as 1.50m, not 1.5m.
        /// </summary>
        public static bool Set(Type type, string name, decimal value)
        {
            byte[] tmpBuffer = new byte[sizeof(decimal)];
            Buffer.BlockCopy(decimal.GetBits(value), 0, tmpBuffer, 0, sizeof(decimal));
            return Set(type, name, tmpBuffer);
        }

        public static bool Set<T>(string name, decimal value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, decimal value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, DateTime value)
        {
            return _Set(type, name, sizeof(long), value.Ticks);
        }

        public static bool Set<T>(string name, DateTime value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, DateTime value)
        {
            return Set(owner?.GetType(), name, value);
        }

        public static bool Set(Type type, string name, TimeSpan value)
        {
            return _Set(type, name, sizeof(long), value.Ticks);
        }

        public static bool Set<T>(string name, TimeSpan value)
        {
            return Set(typeof (T), name, value);
        }

        public static bool Set(this object owner, string name, TimeSpan value)
        {
            return Set(owner?.GetType(), name, value);
        }
    }
}
