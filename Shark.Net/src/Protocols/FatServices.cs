namespace Shark.Net.Protocols
{
    /// <summary>
    /// Fat's own requests; sent as an Int32.
    /// </summary>
    public enum FatServices : int
    {
        Ping,
        Close,
        SynchronizeMode,
        SynchronizeServices
    }

    /// <summary>
    /// The state of a Fat protocol response: which request it answers and how.
    /// </summary>
    public class FatResponseInfo
    {
        public RequestResult Result { get; set; }

        public FatServices Service { get; set; }
    }
}
