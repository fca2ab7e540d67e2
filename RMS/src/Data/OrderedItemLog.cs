/*
 * Records one action taken on an ordered item: the item, the staff member, the action, when it
 * happened and an optional message. The Create overloads build a log from item and staff objects,
 * from raw IDs, or from the item alone. When only the item is given, its LastStaffID and
 * LastUpdate supply the actor and the time. The overloads that take objects return null when one
 * is missing, while the ID overload always returns a log.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold an item action log.
    /// </summary>
    [ProtoContract, DataContract]
    public class OrderedItemLog
    {
        [ProtoMember(1), DataMember]
        public ulong ItemID
        {
            get;
            private set;
        }
        [ProtoMember(2), DataMember]
        public ulong StaffID
        {
            get;
            private set;
        }
        [ProtoMember(3), DataMember]
        public OrderedItemActions Action
        {
            get;
            private set;
        }
        [ProtoMember(4), DataMember]
        public DateTime ActionTime
        {
            get;
            set;
        }
        [ProtoMember(5), DataMember]
        public String Message
        {
            get;
            private set;
        }
        private OrderedItemLog() { }

        public static OrderedItemLog Create(OrderedItemData item, StaffData staff, OrderedItemActions action, DateTime actionTime, String message = null)
        {
            // A missing item or staff gives null rather than a log with zero IDs.
            if (item == null || staff == null) return null;
            var log = new OrderedItemLog();
            log.ItemID = item.ID;
            log.StaffID = staff.ID;
            log.Action = action;
            log.ActionTime = actionTime;
            log.Message = message;
            return log;
        }
        /// <summary>
        /// No lookups or checks are made; any IDs are accepted, including ones with no matching
        /// records.
        /// </summary>
        public static OrderedItemLog Create(ulong itemID, ulong staffID, OrderedItemActions action, DateTime actionTime, String message = null)
        {
            var log = new OrderedItemLog();
            log.ItemID = itemID;
            log.StaffID = staffID;
            log.Action = action;
            log.ActionTime = actionTime;
            log.Message = message;
            return log;
        }

        /// <summary>
        /// Staff and time come from the item's LastStaffID and LastUpdate, so the item must already
        /// carry the change being logged. Otherwise the log shows the staff and time of the
        /// previous change.
        /// </summary>
        public static OrderedItemLog Create(OrderedItemData item, OrderedItemActions action, String message = null)
        {
            if (item == null) return null;
            var log = new OrderedItemLog();
            log.ItemID = item.ID;
            log.StaffID = item.LastStaffID;
            log.Action = action;
            log.ActionTime = item.LastUpdate;
            log.Message = message;
            return log;
        }
    }
}
