namespace Shark.Net
{
    /// <summary>
    /// Marks the service handlers that peers may reach over the network.
    /// </summary>
    public interface INetworkServiceHandler
    {
    }
}
