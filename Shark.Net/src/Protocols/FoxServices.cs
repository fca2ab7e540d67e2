using System;
using System.Collections.Generic;

namespace Shark.Net.Protocols
{
    /// <summary>
    /// Local working mode of a Fox connection; each value is one bit.
    /// </summary>
    [Flags]
    public enum FoxModes
    {
        Unknown = 0,
        Fox1 = 1,
        Fox2 = 2,
        Requestor = 4,
        Responder = 8,
        KeepAlive = 16
    }

    /// <summary>
    /// Fox's own requests; sent as an Int32 in the field of the service ID.
    /// </summary>
    public enum FoxServices : int
    {
        IsFox1Server,
        IsFox2Server,
        ListServices,
        KeepAliveAsRequestor,
        KeepAliveAsResponder,
        Close
    }

    /// <summary>
    /// The kind of a Fox request, sent as one byte; a request of kind 3 is acknowledged with 11.
    /// </summary>
    public enum FoxRequestType : byte
    {
        FoxRequest = 1,
        Fox1SharkRequest = 2,
        Fox2SharkRequest = 3
    }

    public class FoxResponseInfo
    {
        public RequestResult Result { get; set; }

        public FoxServices Service { get; set; }

        /// <summary>
        /// Startup stamp of the responder.
        /// </summary>
        public long Stamp { get; set; }
    }

    /// <summary>
    /// What is known of a peer: its Fox version, its services and its startup stamp.
    /// </summary>
    public class FoxServerCooperationInfo
    {
        public FoxModes CooperationMode { get; set; }

        public Dictionary<string, int> ServiceLookup { get; set; }

        public long StartupStamp { get; set; }
    }

    public class FoxKeepAliveEventArgs : EventArgs
    {
        public Fox Protocol { get; }

        public bool Succeeded { get; }

        public FoxKeepAliveEventArgs(Fox protocol, bool succeeded)
        {
            Protocol = protocol;
            Succeeded = succeeded;
        }
    }
}
