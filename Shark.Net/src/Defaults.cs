namespace Shark.Net
{
    /// <summary>
    /// Called once a request completes, with its result and, when it succeeded, its response.
    /// </summary>
    public delegate void ServiceRequestCallack<T>(RequestResult result, T response, object state);

    /// <summary>
    /// Called when a server's TCP listener stops accepting and is reset.
    /// </summary>
    public delegate void ServerResetEventHandler();
}
