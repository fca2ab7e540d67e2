using System;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry orderedItems add data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderedItemAddData
    {
        #region DATA MEMBERS
        [ProtoMember(1)]
        [DataMember]
        public Identifier OrderIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public OrderingItem[] Items { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public DateTime CheckPoint { get; private set; }

        #endregion

        OrderedItemAddData() { }
        public bool IsValid
        {
            get
            {
                var order = BusinessEntity<Order, OrderData>.Get(OrderIdentifier);
                // Needs a valid order on a table, with table ID not zero, and at least one item to
                // add.
                return order != null && order.IsValid && Items != null && Items.Length > 0 && order.TableID != 0;
            }
        }

        public Order Order
        {
            get { return BusinessEntity<Order, OrderData>.Get(OrderIdentifier); }
        }

        public OrderedItemAddData(Order order, OrderingItem[] items)
        {
            OrderIdentifier = order;
            // CheckPoint records when the sender last saw the order; a null order uses the
            // earliest time in the global settings.
            CheckPoint = (order == null ? GlobalSettings.BeginOfTime : order.LastUpdate);
            Items = items;
        }
    }
}
