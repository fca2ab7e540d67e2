/*
 * Defines the callback signature raised for a changed cache entry and the action codes it reports;
 * several alias names share the Create, Update and Delete values.
 */
using System.Runtime.CompilerServices;

using Shark;
using Shark.Utilities;

namespace Shark.Runtime
{
    public delegate void CacheEntryModifiedEventHandler<TIndex, TData>(CacheEntry<TIndex, TData> entry, CacheEntryActions committed);

    public enum CacheEntryActions : byte
    {
        Unknown = 0x00,
        Create = 0x01,
        Update = 0x02,
        Delete = 0x03,
        Insert = Create,
        New = Create,
        Fetched = Create,
        Modified = Update,
        Removed = Delete
    }
}
