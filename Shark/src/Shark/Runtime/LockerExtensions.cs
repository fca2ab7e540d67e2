/*
 * Lets a Locker acquire or release cache entries by index: each method looks them up with
 * Cache<TIndex, TData>.GetEntries and returns the Locker call's result.
 */
namespace Shark.Runtime
{
    public static class LockerExtensions
    {
        public static Locker Acquire<TIndex, TData>(this Locker operation, params TIndex[] indexes)
        {
            return operation.Acquire(Cache<TIndex, TData>.GetEntries(indexes));
        }

        public static Locker Release<TIndex, TData>(this Locker operation, params TIndex[] indexes)
        {
            return operation.Release(Cache<TIndex, TData>.GetEntries(indexes));
        }
    }
}
