/*
 * Carries notes to update during sync, as one protobuf field or data member; the constructor
 * stores the given array, and no arguments yield an empty one.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class UpdateNotesInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public NoteData[] Notes { get; private set; }

        private UpdateNotesInstruction()
        {

        }

        public UpdateNotesInstruction(params NoteData[] notes)
        {
            Notes = notes;
        }
    }
}
