using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class AddOrderLogsInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public OrderLog[] Logs { get; private set; }

        private AddOrderLogsInstruction()
        {

        }

        /// <summary>
        /// Called with no arguments, this gives an empty array. An explicit null array stays null.
        /// Null entries, the logs that a caller adds only under a condition, are left out.
        /// </summary>
        public AddOrderLogsInstruction(params OrderLog[] logs)
        {
            Logs = logs?.Where(log => log != null).ToArray();
        }

        /// <summary>
        /// A null list maps to null, not to an empty array. The array is a copy, so later changes
        /// to the list are not seen.
        /// </summary>
        public AddOrderLogsInstruction(List<OrderLog> logs)
        {
            Logs = logs == null ? null : logs.ToArray();
        }
    }
}
