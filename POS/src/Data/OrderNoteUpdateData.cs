using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order note update data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderNoteUpdateData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Replaces the note text on an order.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier OrderIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public string NoteText { get; private set; }
        #endregion

        OrderNoteUpdateData() { }
        public bool IsValid
        {
            get
            {
                var order = BusinessEntity<Order, OrderData>.Get(OrderIdentifier);
                return order == null ? false : order.IsValid;
            }
        }

        public Order Order
        {
            get { return BusinessEntity<Order, OrderData>.Get(OrderIdentifier); }
        }

        public OrderNoteUpdateData(Order order, string noteText)
        {
            OrderIdentifier = order;
            NoteText = noteText;
        }
    }
}
