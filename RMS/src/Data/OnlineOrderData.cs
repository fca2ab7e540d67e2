/*
 * Carries an online order: contact name and number, delivery address, delivery fee, total price,
 * distance, delivery time and ordered items. It also defines a wrapper that pairs a list of such
 * orders with a cancelable period. OnlineOrderData is built only through Create and is tagged for
 * protobuf-net and DataContract. OnlineOrdersData has a public constructor and carries only
 * protobuf-net attributes.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold an online order.
    /// </summary>
    [ProtoContract, DataContract]
    public class OnlineOrderData
    {
        [ProtoMember(1), DataMember]
        public ulong ID
        {
            get;
            private set;
        }
        [ProtoMember(2), DataMember]
        public String ContactNumber
        {
            get;
            private set;
        }
        [ProtoMember(3), DataMember]
        public String ContactName
        {
            get;
            private set;
        }
        [ProtoMember(4), DataMember]
        public String DeliveryAddress
        {
            get;
            private set;
        }
        [ProtoMember(5), DataMember]
        public Price DeliveryFee
        {
            get;
            private set;
        }
        [ProtoMember(6), DataMember]
        public Price TotalPrice
        {
            get;
            private set;
        }
        [ProtoMember(7), DataMember]
        public OrderedItemData[] Items
        {
            get;
            private set;
        }
        [ProtoMember(8), DataMember]
        public double Distance
        {
            get;
            private set;
        }
        [ProtoMember(9), DataMember]
        public DateTime DeliveryTime
        {
            get;
            private set;
        }

        private OnlineOrderData() { }
        /// <summary>
        /// contactName comes before contactNumber here, although ContactNumber has the lower tag,
        /// so arguments must follow this order. Items is a params array, so items can be passed
        /// inline or as one array; passing none gives an empty array. The array is stored by
        /// reference, not copied.
        /// </summary>
        public static OnlineOrderData Create(
            ulong id,
            String contactName, 
            String contactNumber, 
            String deliveryAddress, 
            Price deliveryFee, Price totalPrice, double distance, 
            DateTime deliveryTime,
            params OrderedItemData[] items)
        {
            var onlineOrder = new OnlineOrderData();
            onlineOrder.ID = id;
            onlineOrder.ContactName = contactName;
            onlineOrder.ContactNumber = contactNumber;
            onlineOrder.DeliveryAddress = deliveryAddress;
            onlineOrder.Items = items;
            onlineOrder.DeliveryFee = deliveryFee;
            onlineOrder.TotalPrice = totalPrice;
            onlineOrder.Distance = distance;
            onlineOrder.DeliveryTime = deliveryTime;
            return onlineOrder;
        }
    }
    /// <summary>
    /// A data structure to hold the user's open orders and the cancelable period remaining.
    /// </summary>
    [ProtoContract]
    public class OnlineOrdersData
    {
        [ProtoMember(1)]
        public OnlineOrderData[] Orders
        {
            get;
            private set;
        }
        [ProtoMember(2)]
        public uint CancelablePeriod
        {
            get;
            private set;
        }

        private OnlineOrdersData() { }
        /// <summary>
        /// Stores the given orders array reference and the period exactly as passed.
        /// </summary>
        public OnlineOrdersData(OnlineOrderData[] orders, uint cancelablePeriod)
        {
            this.Orders = orders;
            this.CancelablePeriod = cancelablePeriod;
        }
    }
}
