/*
 * Reports a sync's outcome: the SyncIDs listed in Succeed plus a last-update timestamp for each
 * kind of data. Callers build it through the public constructor, while the private one gives
 * protobuf-net a parameterless way to create an instance before filling its members. All setters
 * are private, so values are set only by construction or deserialization.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class SyncResult
    {
        /// <summary>
        /// Protobuf tag numbers identify each member on the wire; changing or reusing one would
        /// make data written under the old numbers load into the wrong property.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public SyncID[] Succeed { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public DateTime LastConfigurationUpdate { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public DateTime LastStaffUpdate { get; private set; }

        /// <summary>
        /// From here on, members carry only ProtoMember, so a DataContractSerializer writes just
        /// Succeed and the two timestamps above, and on that path the rest keep their default
        /// DateTime.
        /// </summary>
        [ProtoMember(4)]
        public DateTime LastFeeUpdate { get; private set; }

        [ProtoMember(5)]
        public DateTime LastCurrencyUpdate { get; private set; }

        [ProtoMember(6)]
        public DateTime LastTableUpdate { get; private set; }

        [ProtoMember(7)]
        public DateTime LastOrderUpdate { get; private set; }

        [ProtoMember(8)]
        public DateTime LastMenuItemUpdate { get; private set; }

        [ProtoMember(9)]
        public DateTime LastMenuGroupUpdate { get; private set; }

        [ProtoMember(10)]
        public DateTime LastTableGroupUpdate { get; private set; }

        [ProtoMember(11)]
        public DateTime LastOrderedItemUpdate { get; private set; }

        [ProtoMember(12)]
        public DateTime LastNoteUpdate { get; private set; }

        [ProtoMember(13)]
        public DateTime LastPrinterUpdate { get; private set; }

        [ProtoMember(14)]
        public DateTime LastPrintingGroupUpdate { get; private set; }

        [ProtoMember(15)]
        public DateTime LastQueuedOrderUpdate { get; private set; }

        private SyncResult()
        {

        }

        /// <summary>
        /// Parameter order differs from tag order: lastConfig comes before lastFeeUpdate and
        /// lastCurrencyUpdate, and lastStaffUpdate follows them, so DateTime arguments passed by
        /// position are easy to swap unnoticed; named arguments avoid that.
        /// </summary>
        public SyncResult(SyncID[] succeed, 
            DateTime lastConfig,
            DateTime lastFeeUpdate,
            DateTime lastCurrencyUpdate,
            DateTime lastStaffUpdate,
            DateTime lastTableUpdate,
            DateTime lastTableGroupUpdate,
            DateTime lastOrderUpdate,
            DateTime lastOrderedItemUpdate,
            DateTime lastMenuItemUpdate,
            DateTime lastMenuGroupUpdate,
            DateTime lastNoteUpdate,
            DateTime lastPrinterUpdate,
            DateTime lastPrintingGroupUpdate)
        {
            Succeed = succeed;
            LastCurrencyUpdate = lastCurrencyUpdate;
            LastConfigurationUpdate = lastConfig;
            LastFeeUpdate = lastFeeUpdate;
            LastStaffUpdate = lastStaffUpdate;
            LastTableUpdate = lastTableUpdate;
            LastTableGroupUpdate = lastTableGroupUpdate;
            LastOrderUpdate = lastOrderUpdate;
            LastOrderedItemUpdate = lastOrderedItemUpdate;
            LastMenuItemUpdate = lastMenuItemUpdate;
            LastMenuGroupUpdate = lastMenuGroupUpdate;
            LastNoteUpdate = lastNoteUpdate;
            LastPrinterUpdate = lastPrinterUpdate;
            LastPrintingGroupUpdate = lastPrintingGroupUpdate;
        }
    }
}
