using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry ordered item scale update between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderedItemScaleUpdateData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Sets the scale of one ordered item.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier ItemIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public decimal Scale { get; private set; }
        #endregion

        OrderedItemScaleUpdateData() { }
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

        public OrderedItemScaleUpdateData(OrderedItem item, decimal scale)
        {
            ItemIdentifier = item;
            Scale = scale;
        }
    }
}
