using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using System.Linq;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry ordered item state between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderedItemStateAddData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Applies one state to several ordered items at once.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier[] ItemIdentifiers { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public OrderedItemStates State { get; private set; }
        #endregion

        OrderedItemStateAddData() { }
        public bool IsValid
        {
            get
            {
                if (ItemIdentifiers == null)
                    return false;

                // Every identifier must resolve; a shorter result means that some items are
                // missing.
                var orderedItems = BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifiers);
                if (orderedItems.Length != ItemIdentifiers.Length)
                    return false;

                for (int i = 0; i < orderedItems.Length; i++)
                    if (orderedItems[i]?.IsValid != true || orderedItems[i].Order?.IsValid != true)
                        return false;

                return true;
            }
        }

        public OrderedItem[] Items
        {
            get { return BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifiers); }
        }

        /// <summary>
        /// Turns each item into an Identifier; a null items array throws.
        /// </summary>
        public OrderedItemStateAddData(OrderedItemStates state, params OrderedItem[] items)
        {
            ItemIdentifiers = new Identifier[items.Length];
            for (int i = 0; i < ItemIdentifiers.Length; i++)
                ItemIdentifiers[i] = items[i];

            State = state;
        }
    }
}
