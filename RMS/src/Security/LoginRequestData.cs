/*
 * Carries login input: a username, a credential type and the password in the form produced by
 * Cryptor.ToMD5.
 */
using ProtoBuf;
using Shark.Utilities;
using System.Runtime.Serialization;

namespace RMS.Security
{
    [ProtoContract]
    [DataContract]
    public class LoginRequestData
    {
        [ProtoMember(1)]
        [DataMember]
        public string Username { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public string Password { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public CredentialType Type { get; private set; }

        public LoginRequestData() : base() { }

        public static LoginRequestData Create(string username, string password, CredentialType type)
        {
            var data = new LoginRequestData();

            data.Username = username;
            // Stores the result of Cryptor.ToMD5 rather than the given text, so the serialized
            // object holds only that form.
            data.Password = Cryptor.ToMD5(password);
            data.Type = type;

            return data;
        }
    }
}
