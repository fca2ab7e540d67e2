/*
 * Builds audit records that tie an order to a staff member, an action, a time and an optional
 * message, serializable through protobuf-net and DataContract. The constructor is private, so
 * every record comes from one of three Create factories. The first takes raw IDs, the second reads
 * the IDs from order and staff objects, and the third takes both the staff ID and the time from
 * the order's own LastStaffID and LastUpdate.
 */
using System;

using System.Runtime.Serialization;

using ProtoBuf;

namespace RMS.Data
{
    [ProtoContract, DataContract]
    public class OrderLog
    {
        #region Attributes
        /// <summary>
        /// Protobuf field numbers identify members in data that is already serialized, so
        /// renumbering members 1 to 5 breaks reading older records.
        /// </summary>
        [ProtoMember(1), DataMember]
        public ulong OrderID { get; private set; }

        [ProtoMember(2), DataMember]
        public ulong StaffID { get; private set; }

        [ProtoMember(3), DataMember]
        public OrderActions Action { get; private set; }

        /// <summary>
        /// Unlike the other members, ActionTime can still be reassigned after the record is
        /// created.
        /// </summary>
        [ProtoMember(4), DataMember]
        public DateTime ActionTime { get; set; }

        [ProtoMember(5), DataMember]
        public String Message { get; private set; }
        #endregion

        #region Methods
        private OrderLog() { }

        public static OrderLog Create(ulong orderID, ulong staffID, OrderActions action, DateTime actionTime, String message = null)
        {
            OrderLog log = new OrderLog();

            log.OrderID = orderID;
            log.StaffID = staffID;
            log.Action = action;
            log.ActionTime = actionTime;
            log.Message = message;

            return log;
        }

        public static OrderLog Create(OrderData order, StaffData staff, OrderActions action, DateTime actionTime, String message = null)
        {
            // Returns null instead of a record when either object is missing.
            if(order == null || staff == null) return null;

            OrderLog log = new OrderLog();

            log.OrderID = order.ID;
            log.StaffID = staff.ID;
            log.Action = action;
            log.ActionTime = actionTime;
            log.Message = message;

            return log;
        }

        public static OrderLog Create(OrderData order, OrderActions action, String message = null)
        {
            if(order == null) return null;

            OrderLog log = new OrderLog();

            log.OrderID = order.ID;
            log.StaffID = order.LastStaffID;
            log.Action = action;
            log.ActionTime = order.LastUpdate;
            log.Message = message;

            return log;
        }
        #endregion
    }
}
