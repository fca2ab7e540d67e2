/*
 * Carries one kind of update to an ordered item: extra fee and discount, scale, or note text. Each
 * constructor sets only the fields for its own kind. The other fields stay at 0 or null.
 */
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry ordered item update data between parties.
    /// </summary>
    public class OrderedItemUpdateData
    {

        /// <summary>
        /// Set from an OrderedItem through its conversion to Identifier.
        /// </summary>
        public Identifier ItemIdentifier { get; private set; }
        public AppliedFee ExtraFee { get; private set; }
        public AppliedFee Discount { get; private set; }
        public string NoteText { get; private set; }
        public decimal Scale { get; private set; }

        public OrderedItemUpdateData(OrderedItem item, AppliedFee extraFee, AppliedFee discount)
        {
            ItemIdentifier = item;
            // A scale of 0 means this update carries no scale.
            Scale = 0;
            ExtraFee = extraFee;
            Discount = discount;
            NoteText = null;
        }

        public OrderedItemUpdateData(OrderedItem item, decimal scale)
        {
            ItemIdentifier = item;
            Scale = scale;
            // Null fees mean this update leaves fees alone.
            ExtraFee = Discount = null;
            NoteText = null;
        }

        public OrderedItemUpdateData(OrderedItem item, string noteText)
        {
            ItemIdentifier = item;
            Scale = 0;
            ExtraFee = Discount = null;
            NoteText = noteText;
        }

        /// <summary>
        /// Valid only while the item exists and is valid and belongs to a valid order. This is
        /// checked again on every read.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var orderedItem = BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier);
                return (orderedItem != null && orderedItem.IsValid && orderedItem.Order != null && orderedItem.Order.IsValid);
            }
        }

        public OrderedItem Item
        {
            // Looks the item up again on each access rather than caching it.
            get { return BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier); }
        }
    }
}
