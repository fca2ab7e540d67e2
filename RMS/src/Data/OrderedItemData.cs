/*
 * Records one item placed on an order: the menu item it came from, that item's name and price as
 * they were at creation, a quantity scale and a state. It also holds fees, the staff who ordered
 * and last changed it, timestamps and a list of notes. Notes are stored as an array but written
 * through NoteText, whose setter splits a comma-separated string into trimmed, space-collapsed,
 * title-cased and de-duplicated entries; the getter rejoins them with ", ". The Create overloads
 * narrow down to the full version, taking data from a MenuItemData and an OrderingItem, and return
 * null when a required object is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;
using System.Globalization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold information about the ordered item.
    /// </summary>
    [ProtoContract, DataContract]
    public class OrderedItemData : IHistorical, IUniqueID, ICloneable<OrderedItemData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID
        {
            get;
            private set;
        }
        [ProtoMember(2), DataMember]
        public ulong OrderID
        {
            get;
            set;
        }
        [ProtoMember(3), DataMember]
        public ulong MenuItemID
        {
            get;
            private set;
        }
        [ProtoMember(4), DataMember]
        public String Name
        {
            get;
            private set;
        }
        /// <summary>
        /// More quantity of this item is ordered.
        /// </summary>
        [ProtoMember(5), DataMember]
        public decimal Scale
        {
            get;
            set;
        }
        [ProtoMember(6), DataMember]
        public Price Price
        {
            get;
            private set;
        }
        [ProtoMember(7), DataMember]
        public OrderedItemStates State
        {
            get;
            set;
        }
        /// <summary>
        /// A fixed or percentage to be added to the total price.
        /// </summary>
        [ProtoMember(8), DataMember]
        public AppliedFee ExtraFee
        {
            get;
            set;
        }
        /// <summary>
        /// A fixed or percentage discount to be subtracted from the total price.
        /// </summary>
        [ProtoMember(9), DataMember]
        public AppliedFee Discount
        {
            get;
            set;
        }
        /// <summary>
        /// All other fees applied by the system to this item.
        /// </summary>
        [ProtoMember(10), DataMember]
        public AppliedFee[] Fees
        {
            get;
            private set;
        }
        [ProtoMember(11), DataMember]
        public DateTime CreationTime
        {
            get;
            set;
        }
        [ProtoMember(12), DataMember]
        public DateTime LastUpdate
        {
            get;
            set;
        }
        [ProtoMember(13), DataMember]
        public ulong FirstStaffID
        {
            get;
            private set;
        }
        [ProtoMember(14), DataMember]
        public ulong LastStaffID
        {
            get;
            set;
        }
        [ProtoMember(15), DataMember]
        public string[] Notes
        {
            get;
            private set;
        }

        private OrderedItemData() { }

        public string NoteText
        {
            get
            {
                // A null array reads as an empty string, never null.
                if (this.Notes == null) return string.Empty;
                return string.Join(", ", this.Notes);
            }
            set
            {
                // Null input clears the notes to an empty array.
                if (value == null)
                {
                    this.Notes = new string[0];
                    return;
                }
                value = value.Trim();
                // For an empty trimmed string the array is cleared here, but execution carries on.
                // The split then yields no parts, the loop adds nothing, and Notes is set to an
                // empty array again.
                if (value == string.Empty)
                {
                    this.Notes = new string[0];
                }
                // Example: "hot sauce ,  no   onions, Hot Sauce" splits into three parts. Each
                // part is trimmed, its inner spaces are collapsed and it is title-cased, giving
                // "Hot Sauce", "No Onions" and "Hot Sauce". The repeat is dropped, leaving two
                // notes.
                var strings = value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (strings == null || strings.Length == 0)
                {
                    this.Notes = new string[0];
                }
                var result = new List<string>();
                for (var i = 0; i < strings.Length; i++)
                {
                    var note = strings[i].Trim();
                    if (note.Length == 0) continue;
                    note = string.Join(" ", note.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries));
                    note = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(note);
                    // The duplicate check runs after title-casing, so entries differing only in
                    // case or spacing merge into one. The list keeps notes in order of first
                    // appearance.
                    if (!result.Contains(note)) result.Add(note);
                }
                this.Notes = result.ToArray();
            }
        }

        public static OrderedItemData Create(
            ulong id,
            ulong orderID,
            ulong menuItemID,
            String name,
            decimal scale,
            Price price,
            ulong firstStaffID,
            ulong lastStaffID,
            OrderedItemStates state,
            AppliedFee[] fees,
            AppliedFee extraFee, 
            AppliedFee discount,
            string noteText,
            DateTime creationTime,
            DateTime lastUpdate)
        {
            var orderedItem = new OrderedItemData();
            orderedItem.ID = id;
            orderedItem.OrderID = orderID;
            orderedItem.MenuItemID = menuItemID;
            orderedItem.Name = name;
            orderedItem.Scale = scale;
            // The Price reference is stored as given. The menu item overloads pass item.Price
            // itself, so the ordered item holds the same price object as that menu item.
            orderedItem.Price = price;
            orderedItem.FirstStaffID = firstStaffID;
            orderedItem.LastStaffID = lastStaffID;
            orderedItem.State = state;
            orderedItem.ExtraFee = extraFee;
            orderedItem.Discount = discount;
            orderedItem.Fees = fees;
            orderedItem.CreationTime = creationTime;
            orderedItem.LastUpdate = lastUpdate;
            // Assigned through the NoteText setter so the text is normalized. A null noteText
            // leaves Notes as an empty array rather than null.
            orderedItem.NoteText = noteText;
            return orderedItem;
        }
        public static OrderedItemData Create(
            ulong id,
            ulong orderID,
            MenuItemData item,
            decimal scale,
            ulong firstStaffID,
            ulong lastStaffID,
            OrderedItemStates state,
            AppliedFee[] fees,
            AppliedFee extraFee, 
            AppliedFee discount,
            string noteText,
            DateTime creationTime,
            DateTime lastUpdate)
        {
            if (item == null) return null;
            // Name and Price are taken from the menu item now and stored on the ordered item,
            // instead of being looked up later through MenuItemID.
            return Create(id, orderID, item.ID, item.Name, scale, item.Price, firstStaffID, lastStaffID, state, fees, extraFee, discount, noteText, creationTime, lastUpdate);
        }
        public static OrderedItemData Create(ulong id, ulong orderID, MenuItemData item, decimal scale, ulong staffID, AppliedFee[] fees, string noteText, DateTime creationTime)
        {
            if (item == null) return null;
            // A new item starts in Ordered state, with staffID as both first and last staff. It
            // has no extra fee or discount, and creationTime is also used as LastUpdate.
            return Create(id, orderID, item, scale, staffID, staffID, OrderedItemStates.Ordered, fees, null, null, noteText, creationTime, creationTime);
        }
        public static OrderedItemData Create(ulong id, OrderData order, MenuItemData item, decimal scale, StaffData staff, AppliedFee[] fees, string noteText, DateTime creationTime)
        {
            // item is not checked here; the next overload returns null for a null item.
            if (order == null || staff == null) return null;
            return Create(id, order.ID, item, scale, staff.ID, fees, noteText, creationTime);
        }
        public static OrderedItemData Create(
            ulong id, 
            OrderData order, 
            MenuItemData item,
            OrderingItem info, 
            StaffData staff, 
            AppliedFee[] fees, 
            DateTime creationTime)
        {
            // All four inputs are required. The OrderingItem supplies scale, extra fee, discount
            // and note text, while name and price come from the menu item rather than from info.
            if (order == null || staff == null || item == null || info == null) return null;
            return Create(
                id,
                order.ID,
                item.ID,
                item.Name,
                info.Scale,
                item.Price,
                staff.ID,
                staff.ID,
                OrderedItemStates.Ordered,
                fees,
                info.ExtraFee,
                info.Discount,
                info.NoteText,
                creationTime,
                creationTime);
        }
        public OrderedItemData Clone()
        {
            // NoteText is passed back through the setter, which normalizes the already normalized
            // notes again. Fees is shared by reference, while ExtraFee, Discount and Price go
            // through their Clone helpers.
            return Create(
                this.ID,
                this.OrderID,
                this.MenuItemID,
                this.Name,
                this.Scale,
                Price.Clone(this.Price),
                this.FirstStaffID,
                this.LastStaffID,
                this.State,
                this.Fees,
                AppliedFee.Clone(this.ExtraFee),
                AppliedFee.Clone(this.Discount),
                this.NoteText,
                this.CreationTime,
                this.LastUpdate);
        }
    }
}
