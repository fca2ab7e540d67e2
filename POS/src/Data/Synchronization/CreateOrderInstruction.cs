/*
 * Wraps one order for synchronization; the private constructor serves deserialization, and the
 * public one stores the given order unchanged, null included.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class CreateOrderInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public OrderData Order { get; private set; }

        private CreateOrderInstruction() 
        {

        }

        public CreateOrderInstruction(OrderData order)
        {
            Order = order;
        }
    }
}
