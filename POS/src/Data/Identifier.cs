/*
 * ProtoBuf wrapper around a single ulong ID.
 */
using ProtoBuf;
using RMS.Common;
using RMS.Data;

namespace POS.Data
{
    [ProtoContract]
    public class Identifier : IUniqueID
    {
        [ProtoMember(1)]
        public ulong ID { get; set; }
        public Identifier() { }
    }
}
