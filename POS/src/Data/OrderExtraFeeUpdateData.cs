using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry orderedItem extra fees between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderExtraFeeUpdateData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Updates the extra fee and the discount of a whole order at once.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier OrderIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public AppliedFee Extra { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public AppliedFee Discount { get; private set; }
        #endregion

        OrderExtraFeeUpdateData() { }
        public bool IsValid
        {
            get
            {
                var order = BusinessEntity<Order, OrderData>.Get(OrderIdentifier);
                // Only the order is checked.
                return (order != null && order.IsValid);
            }
        }

        public Order Order
        {
            get { return BusinessEntity<Order, OrderData>.Get(OrderIdentifier); }
        }

        public OrderExtraFeeUpdateData(Order order, AppliedFee extra, AppliedFee discount)
        {
            OrderIdentifier = order;
            Extra = extra;
            Discount = discount;
        }
    }
}
