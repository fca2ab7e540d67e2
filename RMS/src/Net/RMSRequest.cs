/*
 * Wraps a payload of any type with a credential identifier and type. The secured handlers resolve
 * these before processing, and the public handlers ignore them.
 */
using ProtoBuf;
using RMS.Security;
using System.Runtime.Serialization;

namespace RMS.Net
{
    [ProtoContract]
    [DataContract]
    public sealed class RMSRequest<T>
    {
        [ProtoMember(1)]
        [DataMember]
        public string CredentialID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public CredentialType CredentialType { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public T Data { get; private set; }

        /// <summary>
        /// Leaves all properties at their defaults, for use by deserialization.
        /// </summary>
        public RMSRequest() : base() { }

        public RMSRequest(string credential, CredentialType type, T data) : base()
        {
            CredentialID = credential;
            CredentialType = type;
            Data = data;
        }
    }
}
