using System;

namespace Shark.Net.Data
{
    /// <summary>
    /// Fat sends the type as its first byte and masks it with 51, the sum of Request, Response,
    /// ProtocolMessage and SharkMessage; the direction bits stay on this side.
    /// </summary>
    [Flags]
    public enum MessageTypes : byte
    {
        Request = 1,
        Response = 2,
        Incoming = 4,
        Outgoing = 8,
        ProtocolMessage = 16,
        SharkMessage = 32
    }
}
