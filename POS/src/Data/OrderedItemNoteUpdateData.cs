using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry orderedItem note update data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderedItemNoteUpdateData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Replaces the note text on one ordered item.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier ItemIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public string NoteText { get; private set; }
        #endregion

        OrderedItemNoteUpdateData() { }
        public bool IsValid
        {
            get
            {
                var item = BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier);
                // Only the item is checked, not its order.
                return item == null ? false : item.IsValid;
            }
        }

        public OrderedItem Item
        {
            get { return BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifier); }
        }

        public OrderedItemNoteUpdateData(OrderedItem item, string noteText)
        {
            ItemIdentifier = item;
            NoteText = noteText;
        }
    }
}
