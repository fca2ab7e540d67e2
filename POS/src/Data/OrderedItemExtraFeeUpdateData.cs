using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry item extra fees between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderedItemExtraFeeUpdateData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Updates both the item's extra fee and its discount in one message.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier ItemIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public AppliedFee ExtraFee { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public AppliedFee Discount { get; private set; }
        #endregion

        OrderedItemExtraFeeUpdateData() { }
        public bool IsValid
        {
            get
            {
                var orderedItem = BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier);
                // Both the item and the order that owns it must be valid.
                return (orderedItem != null && orderedItem.IsValid && orderedItem.Order != null && orderedItem.Order.IsValid);
            }
        }

        public OrderedItem Item
        {
            get { return BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier); }
        }

        public OrderedItemExtraFeeUpdateData(OrderedItem item, AppliedFee extra, AppliedFee discount)
        {
            ItemIdentifier = item;
            ExtraFee = extra;
            Discount = discount;
        }
    }
}
