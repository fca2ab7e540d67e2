/*
 * Holds the name and platform of an application whose information is requested, serializable
 * through both protobuf and data contract attributes.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    [ProtoContract]
    [DataContract]
    public class AppInfoRequestData
    {
        [ProtoMember(1)]
        [DataMember]
        public string Name { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public OS OS { get; set; }

        public AppInfoRequestData() : base() { }
    }
}
