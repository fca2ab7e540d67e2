using Shark.Components;

namespace Shark.Net
{
    /// <summary>
    /// A request that came over a connection, with the states of the request and of its response.
    /// </summary>
    public interface INetworkServiceRequestInfo : IServiceRequestInfo
    {
        Connection Connection { get; }

        object RequestState { get; }

        object ResponseState { get; }
    }
}
