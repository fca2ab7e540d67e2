/*
 * Carries a batch of ordered-item log records as one sync instruction, written as protobuf field 1
 * or as a data member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class AddOrderedItemLogsInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public OrderedItemLog[] Logs { get; private set; }

        private AddOrderedItemLogsInstruction()
        {

        }

        /// <summary>
        /// Keeps the caller's array as it is, null entries included, unlike
        /// AddOrderLogsInstruction; called with no arguments, Logs is an empty array.
        /// </summary>
        public AddOrderedItemLogsInstruction(params OrderedItemLog[] logs)
        {
            Logs = logs;
        }

        /// <summary>
        /// Copies the list, so later changes to it don't reach Logs; a null list leaves Logs null.
        /// </summary>
        public AddOrderedItemLogsInstruction(List<OrderedItemLog> logs)
        {
            Logs = logs == null ? null : logs.ToArray();
        }
    }
}
