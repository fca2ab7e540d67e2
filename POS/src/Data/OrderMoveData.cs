using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order move data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderMoveData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Moves an order from one table to another.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier OrderIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public Identifier FromIdentifier { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public Identifier ToIdentifier { get; private set; }
        #endregion

        OrderMoveData() { }
        public bool IsValid
        {
            get
            {
                var from = BusinessEntity<Table, TableData>.Get(FromIdentifier);
                var to = BusinessEntity<Table, TableData>.Get(ToIdentifier);

                // The move is refused early when both tables have the same ID, including both
                // missing, unless the source table is online.
                if (from?.IsOnline != true && from?.ID == to?.ID)
                    return false;

                var order = BusinessEntity<Order, OrderData>.Get(OrderIdentifier);
                // The target table must be free, and the source table must hold this very order.
                return (order?.IsValid == true && from?.ID > 0 && from?.IsValid == true && to?.IsValid == true && to.ID > 0 && to.Order == null && from.Order != null && from.Order.ID == order.ID);
            }
        }

        public Order Order
        {
            get { return BusinessEntity<Order, OrderData>.Get(OrderIdentifier); }
        }

        public Table From
        {
            get { return BusinessEntity<Table, TableData>.Get(FromIdentifier); }
        }

        public Table To
        {
            get { return BusinessEntity<Table, TableData>.Get(ToIdentifier); }
        }

        public OrderMoveData(Order order, Table from, Table to)
        {
            OrderIdentifier = order;
            FromIdentifier = from;
            ToIdentifier = to;
        }
    }
}
