/*
 * ProtoBuf reply to a join request, returning a token ID and a session to the joining host.
 */
using RMS.Common;
using ProtoBuf;

namespace POS.Data
{
    [ProtoContract]
    public class HostJoinResult
    {
        [ProtoMember(1)]
        internal int TokenID { get; private set; }

        [ProtoMember(2)]
        internal string Session { get; private set; }

        /// <summary>
        /// Used by ProtoBuf when it deserializes.
        /// </summary>
        HostJoinResult() { }
        internal HostJoinResult(int tokenID, string session)
        {
            TokenID = tokenID;
            Session = session;
        }
    }
}
