using System;
using System.Collections.Generic;
using System.Linq;

namespace Shark.Runtime
{
    /// <summary>
    /// Represents the state of an asynchronous operation. This class is the base of all Shark asynchronous state classes.
    /// </summary>
    /// <remarks>
    /// <para>All Shark asynchronous state classes should inherit <c>AsyncOperationState</c>. The class provides flags indicating if the operation is waiting, completed, succeed and failed.</para>
    /// </remarks>
    public abstract class AsyncOperationState : IAsyncOperationState
    {
        /// <summary>
        /// Callbacks queued before completion, in registration order.
        /// </summary>
        private struct _CallbackInfo
        {
            public AsyncOperationCallback Callback;
            public object State;
        }

        private struct _CallbackConverterInfo<T>
        {
            public AsyncOperationCallback<T> Callback;
            public T OnFailure;

            public object State;
        }

        private Queue<_CallbackInfo> _CallbackInfos = new Queue<_CallbackInfo>();

        /// <summary>
        /// Adapts an untyped callback to a typed one; on failure, or when the response cannot be
        /// cast to T, the callback gets OnFailure instead.
        /// </summary>
        private static void _CallbackConverter<T>(IAsyncOperationState result, object state)
        {
            var _Info = (_CallbackConverterInfo<T>)state;

            try
            {
                _Info.Callback((result.IsSucceed) ? (T)result.Response : _Info.OnFailure, _Info.State);
            }
            catch (InvalidCastException)
            {
                _Info.Callback(_Info.OnFailure, _Info.State);
            }
        }

        /// <summary>
        /// Registers a callback to be called when the state becomes inactive.
        /// </summary>
        /// <param name="callback">The callback function to be registered.</param>
        /// <param name="state">The state to be passed to the <paramref name="callback"/>.</param>
        /// <remarks>
        /// <para>The <paramref name="callback"/> function is invoked from the worker process.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="callback"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public void RegisterCallback(AsyncOperationCallback callback, object state = null)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            // Checking completion and enqueueing under the same lock as the Notify methods means a
            // callback is never missed and never run twice.
            lock (this)
            {
                if (IsCompleted)
                {
                    try
                    {
                        // Already complete: runs at once on the caller's thread, inside the lock,
                        // and exceptions from the callback are swallowed.
                        callback(this, state);
                    }
                    catch (Exception) { }
                }
                else
                    _CallbackInfos.Enqueue(new _CallbackInfo() { Callback = callback, State = state });
            }
        }

        /// <summary>
        /// Registers a callback to be called when the state becomes inactive.
        /// </summary>
        /// <typeparam name="T">Type of the response to be converted into.</typeparam>
        /// <param name="callback">The callback function to be registered.</param>
        /// <param name="state">The state to be passed to the <paramref name="callback"/>.</param>
        /// <param name="onFailure">The default value which is passed to the <paramref name="callback"/> when the operation is failed and the response cannot be converted into type <c>T</c>.</param>
        /// <remarks>
        /// <para>The <paramref name="callback"/> function is invoked from the worker process.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="callback"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public void RegisterCallback<T>(AsyncOperationCallback<T> callback, object state = null, T onFailure = default(T))
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            RegisterCallback(_CallbackConverter<T>, new _CallbackConverterInfo<T>() { Callback = callback, OnFailure = onFailure, State = state });
        }

        /// <summary>
        /// Gets whether the state is waiting to start.
        /// </summary>
        public bool IsWaiting { get; private set; } = true;

        /// <summary>
        /// Gets whether the state is completed or not.
        /// </summary>
        public bool IsCompleted { get; private set; } = false;

        /// <summary>
        /// Gets whether the state has succeed or not.
        /// </summary>
        public bool IsSucceed { get; private set; } = false;

        /// <summary>
        /// Gets whether the state has failed or not.
        /// </summary>
        public bool IsFailed { get; private set; } = false;


        /// <summary>
        /// Gets the exception which the state has encountered.
        /// </summary>
        public Exception Exception { get; private set; } = null;

        /// <summary>
        /// Gets the response which resulted by the asynchronous operation.
        /// </summary>
        public object Response { get; private set; } = null;

        /// <summary>
        /// Only the first of NotifySuccess or NotifyFailure has any effect; later calls return with
        /// no change.
        /// </summary>
        protected virtual void NotifySuccess(object response)
        {
            lock (this)
            {
                if (IsCompleted)
                    return;

                IsWaiting = false;

                Response = response;
         
                IsSucceed = true;
                // Flags are set before callbacks run, so a callback that reads state sees it as
                // completed.
                IsCompleted = true;

                // Callbacks run while the lock is held; a callback that waits on another thread
                // which locks this state will deadlock.
                while (_CallbackInfos.Count > 0)
                {
                    var _Info = _CallbackInfos.Dequeue();

                    try
                    {
                        _Info.Callback(this, _Info.State);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Mirror of NotifySuccess: stores the exception, drains callbacks, and swallows their
        /// errors.
        /// </summary>
        protected void NotifyFailure(Exception exception)
        {
            lock (this)
            {
                if (IsCompleted)
                    return;

                IsWaiting = false;

                Exception = exception;

                IsFailed = true;
                IsCompleted = true;

                while (_CallbackInfos.Count > 0)
                {
                    var _Info = _CallbackInfos.Dequeue();

                    try
                    {
                        _Info.Callback(this, _Info.State);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Only clears IsWaiting; it does nothing once the state is complete.
        /// </summary>
        protected void NotifyStart()
        {
            lock (this)
            {
                if (IsCompleted)
                    return;

                IsWaiting = false;
            }
        }

        protected AsyncOperationState() { }
    }
}
