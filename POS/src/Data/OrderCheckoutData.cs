using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order checkout data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderCheckoutData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Set from an Order, which is assigned here as an Identifier.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier OrderIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public int ItemCount { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public Price TotalPrice { get; private set; }

        [ProtoMember(4)]
        [DataMember]
        public Price CheckoutPrice { get; private set; }

        [ProtoMember(5)]
        [DataMember]
        public bool Print { get; private set; }

        #endregion

        public Order Order
        {
            // Looks the order up again on every read, so it reflects the current state, not a
            // stored copy.
            get { return BusinessEntity<Order, OrderData>.Get(OrderIdentifier); }
        }

        OrderCheckoutData() { }
        public bool IsValid
        {
            get
            {
                var order = BusinessEntity<Order, OrderData>.Get(OrderIdentifier);
                // Checkout goes ahead only if the item count and both prices still match what was
                // captured, so an order changed in the meantime is refused.
                return order != null && order.IsValid && order.Items.Length == ItemCount && order.CheckoutPrice == CheckoutPrice && order.TotalPrice == TotalPrice;
            }
        }

        /// <summary>
        /// Takes a snapshot of the order; a null order throws here.
        /// </summary>
        public OrderCheckoutData(Order order, bool print)
        {
            OrderIdentifier = order;
            ItemCount = order.Items.Length;
            TotalPrice = order.TotalPrice;
            CheckoutPrice = order.CheckoutPrice;
            Print = print;
        }
    }
}
