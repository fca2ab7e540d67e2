using System;

namespace Shark.Net
{
    public enum ConnectionState
    {
        Closed,
        Starting,
        Initializing,
        Handshaking,
        Active,
        Closing
    }

    /// <summary>
    /// Active: this side opened the connection; Passive: a server accepted it.
    /// </summary>
    public enum ConnectionMode
    {
        Unknown,
        Active,
        Passive
    }

    /// <summary>
    /// The operations that are scheduled on a connection at a time.
    /// </summary>
    [Flags]
    public enum ConnectionOperations
    {
        None = 0,
        Checking = 1,
        Reading = 2,
        Writing = 4,
        Processing = 8
    }

    /// <summary>
    /// Unknown means that no reason is recorded yet.
    /// </summary>
    public enum ConnectionCloseReason
    {
        Unknown,
        Disposed,
        Destroying,
        RequestedByApplication,
        RequestedByRemoteMachine,
        ConnectionInterrupted,
        ProtocolViolation,
        Timeout,
        PingingFailed,
        ErrorDuringReading,
        ErrorDuringWriting,
        ErrorDuringChecking,
        ErrorDurringProcessing
    }
}
