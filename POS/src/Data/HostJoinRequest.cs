/*
 * ProtoBuf message a host sends to join: its endpoint, the time its order data last changed,
 * whether it is primary, and a token and session.
 */
using RMS.Common;
using ProtoBuf;
using RMS.Data;
using System;
using System.Net;

namespace POS.Data
{
    [ProtoContract]
    public class HostJoinRequest
    {
        [ProtoMember(1)]
        public string IP { get; private set; }

        [ProtoMember(2)]
        public int Port { get; private set; }

        [ProtoMember(3)]
        internal DateTime LastOrderDataModifiedUtc { get; private set; }

        [ProtoMember(4)]
        internal bool IsPrimary { get; private set; }

        [ProtoMember(5)]
        internal int TokenID { get; private set; }

        [ProtoMember(6)]
        internal string Session { get; private set; }

        /// <summary>
        /// Parses IP again on every access. An IP string that does not parse makes this throw.
        /// </summary>
        internal IPEndPoint HostAddress { get { return new IPEndPoint(IPAddress.Parse(IP), Port); } }

        /// <summary>
        /// Used by ProtoBuf when it deserializes.
        /// </summary>
        HostJoinRequest() { }
        internal HostJoinRequest(IPAddress hostAddress, int hostPort, DateTime lastOrderDataModifiedUtc, bool isPrimary, int tokenID, string session)
        {
            // The address is stored as text and rebuilt by HostAddress.
            IP = hostAddress.ToString();
            Port = hostPort;
            LastOrderDataModifiedUtc = lastOrderDataModifiedUtc;
            IsPrimary = isPrimary;
            TokenID = tokenID;
            Session = session;
        }
    }
}
