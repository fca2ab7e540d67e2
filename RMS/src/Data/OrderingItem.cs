/*
 * Captures what a customer asks for when ordering a menu item: its ID, an optional extra fee and
 * discount, a quantity scale and note text, with no price or name. OrderedItemData.Create later
 * combines it with the menu item's own data. The Create overloads accept either an ID or a
 * MenuItemData, and the MenuItemData versions return null for a null item. The shortest overload
 * leaves the extra fee and discount null.
 */
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold the information about ordered items from the customer side.
    /// </summary>
    [ProtoContract, DataContract]
    public class OrderingItem
    {
        [ProtoMember(1), DataMember]
        public ulong MenuItemID
        {
            get;
            private set;
        }
        [ProtoMember(2), DataMember]
        public AppliedFee ExtraFee
        {
            get;
            set;
        }
        [ProtoMember(3), DataMember]
        public AppliedFee Discount
        {
            get;
            set;
        }
        [ProtoMember(4), DataMember]
        public string NoteText
        {
            get;
            set;
        }
        [ProtoMember(5), DataMember]
        public decimal Scale
        {
            get;
            set;
        }

        private OrderingItem() { }

        public static OrderingItem Create(ulong menuItemID, AppliedFee extraFee, AppliedFee discount, decimal scale, string noteText)
        {
            var item = new OrderingItem();
            item.MenuItemID = menuItemID;
            item.Discount = discount;
            item.ExtraFee = extraFee;
            // The note text is stored raw. Trimming, splitting and title-casing happen only when
            // it reaches the NoteText setter of OrderedItemData.
            item.NoteText = noteText;
            item.Scale = scale;
            return item;
        }
        public static OrderingItem Create(MenuItemData menuItem, AppliedFee extraFee, AppliedFee discount, decimal scale, string noteText)
        {
            if (menuItem == null) return null;
            return Create(menuItem.ID, extraFee, discount, scale, noteText);
        }
        public static OrderingItem Create(MenuItemData menuItem, decimal scale, string noteText)
        {
            // Passing a null menuItem flows into the overload above and yields null.
            return Create(menuItem, null, null, scale, noteText);
        }
    }
}
