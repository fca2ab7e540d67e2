/*
 * Holds one order for a table: its state, the staff who opened and last changed it, a note, system
 * fees, an optional extra fee and discount, and the total and checkout prices. The Create
 * overloads form a chain in which each one fills defaults and calls the next, ending at the full
 * version. Starting from table and staff objects, the chain moves to their IDs, then to an empty
 * fee array with no extra fee or discount, then to Serving state with null prices. Most properties
 * have public setters so the order can change after creation; ID and Fees stay private.
 */
using System;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold order information.
    /// </summary>
    [ProtoContract, DataContract]
    public class OrderData : IHistorical, IUniqueID, ICloneable<OrderData>
    {
        [ProtoMember(1), DataMember]
        public DateTime CreationTime
        {
            get;
            set;
        }
        [ProtoMember(2), DataMember]
        public DateTime LastUpdate
        {
            get;
            set;
        }
        [ProtoMember(3), DataMember]
        public ulong ID
        {
            get;
            private set;
        }
        /// <summary>
        /// A fee fixed or percentage to be added to the order total price
        /// </summary>
        [ProtoMember(4), DataMember]
        public AppliedFee ExtraFee
        {
            get;
            set;
        }
        /// <summary>
        /// A fixed or percentage discount to be subtracted from the order total price
        /// </summary>
        [ProtoMember(5), DataMember]
        public AppliedFee Discount
        {
            get;
            set;
        }
        /// <summary>
        /// All other fees applied by the system to the order.
        /// </summary>
        [ProtoMember(6), DataMember]
        public AppliedFee[] Fees
        {
            get;
            private set;
        }
        [ProtoMember(7), DataMember]
        public ulong TableID
        {
            get;
            set;
        }
        [ProtoMember(8), DataMember]
        public OrderStates State
        {
            get;
            set;
        }
        [ProtoMember(9), DataMember]
        public ulong FirstStaffID
        {
            get;
            set;
        }
        [ProtoMember(10), DataMember]
        public ulong LastStaffID
        {
            get;
            set;
        }
        [ProtoMember(11), DataMember]
        public string NoteText
        {
            get;
            set;
        }
        [ProtoMember(12), DataMember]
        public Price TotalPrice
        {
            get;
            set;
        }
        [ProtoMember(13), DataMember]
        public Price CheckoutPrice
        {
            get;
            set;
        }

        private OrderData() { }

        public static OrderData Create(
            ulong id,
            ulong tableID,
            OrderStates state,
            AppliedFee[] fees,
            AppliedFee extraFee, 
            AppliedFee discount,
            ulong firstStaffID,
            ulong lastStaffID, 
            string notes,
            Price totalPrice,
            Price checkoutPrice,
            DateTime creationTime,
            DateTime lastUpdate)
        {
            var order = new OrderData();
            order.ID = id;
            order.TableID = tableID;
            order.ExtraFee = extraFee;
            order.Discount = discount;
            order.State = state;
            order.Fees = fees;
            order.FirstStaffID = firstStaffID;
            order.LastStaffID = lastStaffID;
            order.CreationTime = creationTime;
            order.LastUpdate = lastUpdate;
            order.NoteText = notes;
            order.TotalPrice = totalPrice;
            order.CheckoutPrice = checkoutPrice;
            return order;
        }
        public static OrderData Create(
            ulong id,
            ulong tableID,
            AppliedFee[] fees,
            AppliedFee extraFee,
            AppliedFee discount,
            ulong staffID,
            string notes,
            DateTime creationTime)
        {
            // A new order starts in Serving, with staffID recorded as both first and last staff.
            // Both prices are null, and creationTime also becomes LastUpdate.
            return Create(id, tableID, OrderStates.Serving, fees, extraFee, discount, staffID, staffID, notes, null, null, creationTime, creationTime);
        }
        public static OrderData Create(ulong id, ulong tableID, ulong staffID, string notes, DateTime creationTime)
        {
            // Fees starts as an empty array rather than null, and the extra fee and discount start
            // as null.
            return Create(id, tableID, new AppliedFee[0], null, null, staffID, notes, creationTime);
        }
        public static OrderData Create(ulong id, TableData table, StaffData staff, string notes, DateTime creationTime)
        {
            // Returns null instead of throwing when the table or staff is missing, so callers must
            // check the result.
            if (table == null || staff == null) return null;
            return Create(id, table.ID, staff.ID, notes, creationTime);
        }
        public OrderData Clone()
        {
            // ExtraFee, Discount and both prices go through their Clone helpers. The Fees array
            // reference is passed as it stands, so the copy and the original hold the same array.
            return Create(
                this.ID,
                this.TableID,
                this.State,
                this.Fees,
                AppliedFee.Clone(this.ExtraFee),
                AppliedFee.Clone(this.Discount),
                this.FirstStaffID,
                this.LastStaffID,
                this.NoteText,
                Price.Clone(this.TotalPrice),
                Price.Clone(this.CheckoutPrice),
                this.CreationTime,
                this.LastUpdate);
        }
    }
}
