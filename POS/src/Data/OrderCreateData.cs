using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order creation data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderCreateData
    {
        #region DATA MEMBERS
        [ProtoMember(1)]
        [DataMember]
        public Identifier TableIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public OrderingItem[] Items { get; private set; }

        #endregion

        OrderCreateData() { }
        public bool IsValid
        {
            get
            {
                // Ordering is allowed only on an existing, valid table with an ID above zero and
                // no open order.
                var table = BusinessEntity<Table, TableData>.Get(TableIdentifier);
                return table != null && table.ID > 0 && table.IsValid && table.Order == null;
            }
        }

        public Table Table
        {
            get { return BusinessEntity<Table, TableData>.Get(TableIdentifier); }
        }

        public OrderCreateData(Table table, OrderingItem[] items)
        {
            // Items are not checked in IsValid, so a null or empty array is accepted here.
            TableIdentifier = table;
            Items = items;
        }
    }
}
