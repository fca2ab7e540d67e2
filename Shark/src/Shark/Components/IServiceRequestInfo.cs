namespace Shark.Components
{
    /// <summary>
    /// Untyped request that a service handler receives; handlers cast it to their own
    /// ServiceRequestInfo.
    /// </summary>
    public interface IServiceRequestInfo
    {
    }
}
