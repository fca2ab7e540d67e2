/*
 * Carries ordered items whose changes are to be synced, in protobuf field 1 and as a data member.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class UpdateOrderedItemsInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public OrderedItemData[] Items { get; private set; }

        private UpdateOrderedItemsInstruction()
        {

        }

        /// <summary>
        /// Keeps the caller's array, so later edits to it show in Items.
        /// </summary>
        public UpdateOrderedItemsInstruction(params OrderedItemData[] items)
        {
            Items = items;
        }
    }
}
