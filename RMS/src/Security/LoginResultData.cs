/*
 * The reply to a login: a result code, a credential identifier and the ID of a subject.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Security
{
    [ProtoContract]
    [DataContract]
    public class LoginResultData
    {
        [ProtoMember(1)]
        [DataMember]
        public string CredentialID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public ulong SubjectID { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public LoginResult Result { get; private set; }

        public LoginResultData() : base() { }

        public static LoginResultData Create(LoginResult result, string credentialID, ulong subjectID)
        {
            // The setters are private, so apart from deserialization, this object initializer
            // inside the class is the only way to set the properties.
            return new LoginResultData { Result = result, CredentialID = credentialID, SubjectID = subjectID };
        }
    }
}
