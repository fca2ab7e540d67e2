/*
 * Callback delegates receiving an async operation's state, or its typed response, together with
 * user state.
 */
namespace Shark.Runtime
{
    public delegate void AsyncOperationCallback(IAsyncOperationState result, object state);

    public delegate void AsyncOperationCallback<T>(T response, object state);
}
