using Shark.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Shark.Runtime
{
    /// <summary>
    /// Provides functionality to lock *singleton typed objects
    /// </summary>
    /// <remarks>
    /// <para>
    /// Lock target objects must be implementing <c>ITypeScopeDistinguishable</c> to determine if they are unique. Each object must expose itself as a singleton so the <c>Locker</c> could determine the uniqueness of them.
    /// </para>
    /// <para>
    /// To keep same thread viability of target objects, the Locker implicitly locks all the target objects when executing a specific action depending on them. The libray enables easy thread-safe development.
    /// </para>
    /// <para>
    /// The default <c>Locker</c> object implements <c>IEnumerable</c>, allowing string initialiser usage.
    /// </para>
    /// </remarks>
    public class Locker : IEnumerable
    {
        /// <summary>
        /// Objects to lock; a HashSet drops duplicate additions.
        /// </summary>
        private HashSet<ITypeScopeDistinguishable> _Objects = new HashSet<ITypeScopeDistinguishable>();

        /// <summary>
        /// Shared, growing type to rank table; the first type ever seen gets rank 0, and ranks fix
        /// the global lock order across all Lockers.
        /// </summary>
        private static Dictionary<Type, int> _MappedTypes = new Dictionary<Type, int>();

        /// <summary>
        /// Takes locks one per level of recursion, so all objects stay locked until the handler
        /// returns; the depth equals the object count.
        /// </summary>
        private static T _Process<T>(Object[] objects, int index, Object handler)
        {
            lock (objects[index])
            {
                if (objects.Length > index + 1)
                {
                    return _Process<T>(objects, index + 1, handler);
                }
                else
                {
                    // Action and Func share this path; an Action result comes back as default(T).
                    if (handler is Action)
                    {
                        (handler as Action).Invoke();

                        return default(T);
                    }
                    else
                        return (handler as Func<T>).Invoke();
                }
            }
        }

        private static ITypeScopeDistinguishable[] _Sort(HashSet<ITypeScopeDistinguishable> objects)
        {
            var _Temp = new Dictionary<ITypeScopeDistinguishable, Int32>();

            foreach (var _Object in objects)
            {
                // Locks the instance the object reports as its type scope unique instance, not the
                // object itself; null or repeated instances are skipped.
                var _Object2 = _Object.TypeScopeUniqueInstance;

                if (_Object2 == null || _Temp.ContainsKey(_Object2))
                    continue;

                var _Type = _Object2.GetType();

                lock (_MappedTypes)
                {
                    if (!_MappedTypes.ContainsKey(_Type))
                        _MappedTypes[_Type] = _MappedTypes.Count;

                    _Temp[_Object2] = _MappedTypes[_Type];
                }
            }

            var _Temp2 = _Temp.Keys.ToArray();

            // Orders by type rank and then by identifier so that every thread acquires shared
            // objects in the same sequence, which prevents lock order deadlocks.
            for (int i = 0; i < _Temp2.Length - 1; i++)
                for (int j = i + 1; j < _Temp2.Length; j++)
                    if (_Temp[_Temp2[i]] > _Temp[_Temp2[j]] || (_Temp[_Temp2[i]] == _Temp[_Temp2[j]] && _Temp2[i].TypeScopeUniqueIdentifier > _Temp2[j].TypeScopeUniqueIdentifier))
                    {
                        var _Swap = _Temp2[i];

                        _Temp2[i] = _Temp2[j];
                        _Temp2[j] = _Swap;
                    }

            return _Temp2;
        }

        /// <summary>
        /// Adds objects to the lock object list which will be locked on a action depending on
        /// </summary>
        /// <param name="objects">Object to be locked which the action depends on - objects must be implementing ITypeScopeDistinguishable interface to determine the thread-safety</param>
        public void Add(params ITypeScopeDistinguishable[] objects)
        {
            foreach (var _Object in objects)
                if (_Object != null)
                    _Objects.Add(_Object);
        }

        /// <summary>
        /// Removes objects from the lock object list
        /// </summary>
        /// <param name="objects">Object to be removed from the lock object list</param>
        public void Remove(params ITypeScopeDistinguishable[] objects)
        {
            foreach (var _Object in objects)
                if (_Object != null)
                    _Objects.Remove(_Object);
        }

        /// <summary>
        /// Adds objects to the lock object list as a chained call.
        /// </summary>
        /// <param name="objects">Object to be locked which the action depends on - objects must be implementing ITypeScopeDistinguishable interface to determine the thread-safety</param>
        /// <returns>Returns current Locker object which the function has been called on</returns>
        public Locker Acquire(params ITypeScopeDistinguishable[] objects)
        {
            Add(objects);

            return this;
        }

        /// <summary>
        /// Removes objects from the lock object list as a chained call.
        /// </summary>
        /// <param name="objects">Object to be removed from the lock object list</param>
        /// <returns>Returns current Locker object which the function has been called on</returns>
        public Locker Release(params ITypeScopeDistinguishable[] objects)
        {
            Remove(objects);

            return this;
        }

        public IEnumerator GetEnumerator()
        {
            return _Objects.GetEnumerator();
        }

        /// <summary>
        /// Process an action giving thread-safety of the action by locking all the specified objects belonging to the current lock object list
        /// </summary>
        /// <param name="action">Action to be executed thread-safely</param>
        public Locker Process(Action action)
        {
            // Action null check comes before the try here, so a null action is thrown without
            // being logged.
            if (action == null)
                throw new ArgumentNullException();

            try
            {
                // An empty list runs the action without taking any lock.
                if (_Objects.Count == 0)
                {
                    action();
                }
                else
                {
                    var _Objects = _Sort(this._Objects);

                    _Process<Object>(_Objects, 0, action);
                }
            }
            catch (Exception ex)
            {
                if (Framework.LogEnabled)
                    Log<Locker>.Error("Error detected while processing action", "Action: " + action.Method.Name, "Error: " + ex.Message, ex.StackTrace);

                // Rethrowing the caught variable replaces the original stack trace; the logged
                // StackTrace keeps the original.
                throw ex;
            }

            return this;
        }

        /// <summary>
        /// Process an action giving thread-safety of the action by locking all the specified objects belonging to the current lock object list
        /// </summary>
        /// <param name="action">Action to be executed thread-safely</param>
        public T Process<T>(Func<T> action)
        {
            try
            {
                // Here the null check sits inside the try, so its handler reads action.Method on a
                // null action.
                if (action == null)
                    throw new ArgumentNullException();

                if (_Objects.Count == 0)
                {
                    return action();
                }
                else
                {
                    var _Objects = _Sort(this._Objects);

                    return _Process<T>(_Objects, 0, action);
                }
            }
            catch (Exception ex)
            {
                if (Framework.LogEnabled)
                    Log<Locker>.Error("Error detected while processing action", "Action: " + action.Method.Name, "Error: " + ex.Message, ex.StackTrace);

                throw ex;
            }
        }
    }
}
