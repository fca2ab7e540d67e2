/*
 * Carries orders to update in one sync instruction; the constructor takes any number of orders and
 * stores the array without copying.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class UpdateOrdersInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public OrderData[] Orders { get; private set; }

        private UpdateOrdersInstruction()
        {

        }

        public UpdateOrdersInstruction(params OrderData[] order)
        {
            Orders = order;
        }
    }
}
