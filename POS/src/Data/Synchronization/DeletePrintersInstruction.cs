/*
 * Lists the IDs of printers to delete in one sync instruction; the constructor keeps the passed
 * array, and no arguments give an empty one.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class DeletePrintersInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public ulong[] IDs { get; private set; }

        private DeletePrintersInstruction()
        {

        }

        public DeletePrintersInstruction(params ulong[] ids)
        {
            IDs = ids;
        }
    }
}
