/*
 * Status view of an asynchronous operation: flags for waiting, completed, succeeded and failed,
 * its exception and response, and callback registration, where the typed form takes a value to use
 * on failure.
 */
using System;

namespace Shark.Runtime
{
    public interface IAsyncOperationState
    {
        bool IsWaiting { get; }

        bool IsCompleted { get; }

        bool IsSucceed { get; }

        bool IsFailed { get; }

        Exception Exception { get; }

        object Response { get; }

        void RegisterCallback(AsyncOperationCallback callback, object state = null);

        void RegisterCallback<T>(AsyncOperationCallback<T> callback, object state = null, T onFailure = default(T));
    }
}
