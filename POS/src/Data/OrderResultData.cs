/*
 * Bundles order records and ordered-item records for transfer in both ProtoBuf and DataContract
 * form. Several Create overloads accept arrays, lists or single records. Each overload reduces to
 * the array-and-array form that sets both properties.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using System.Collections.Generic;
using POS.Business;

namespace POS.Data
{
    [ProtoContract]
    [DataContract]
    public class OrderResultData
    {
        #region DATA MEMBERS
        [ProtoMember(1)]
        [DataMember]
        public OrderData[] Orders { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public OrderedItemData[] Items { get; private set; }
        #endregion

        OrderResultData() { }
        /// <summary>
        /// Stores the arrays as given. Null stays null.
        /// </summary>
        public static OrderResultData Create(OrderData[] orders, OrderedItemData[] items)
        {
            var instance = new OrderResultData();

            instance.Orders = orders;
            instance.Items = items;

            return instance;
        }

        public static OrderResultData Create(List<OrderData> orders, OrderedItemData[] items)
        {
            // A null list becomes a null array, not an empty one.
            return Create(orders == null ? null : orders.ToArray(), items);
        }
        public static OrderResultData Create(OrderData[] orders, List<OrderedItemData> items)
        {
            return Create(orders, items == null ? null : items.ToArray());
        }

        public static OrderResultData Create(List<OrderData> orders, List<OrderedItemData> items)
        {
            // Converts only the items here. The orders list is converted by the overload taking a
            // list and an array.
            return Create(orders, items == null ? null : items.ToArray());
        }

        public static OrderResultData Create(OrderData order, List<OrderedItemData> items)
        {
            // Always yields a one-element orders array, even when order is null.
            return Create(new[] { order }, items);
        }

        public static OrderResultData Create(OrderData order1, OrderData order2, List<OrderedItemData> items)
        {
            // Two orders go out in the given order. The orders do not need to differ.
            return Create(new[] { order1, order2 }, items);
        }

        /// <summary>
        /// Gives one-element arrays for both the order and the item.
        /// </summary>
        public static OrderResultData Create(OrderData order, OrderedItemData item)
        {
            return Create(new[] { order }, new[] { item });
        }
    }
}
