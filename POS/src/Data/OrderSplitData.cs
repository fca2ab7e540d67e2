using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order split data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderSplitData
    {
        #region DATA MEMBERS
        /// <summary>
        /// Moves the chosen items of the source table's order to the target table.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier SourceIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public Identifier TargetIdentifier { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public Identifier[] ItemIdentifiers { get; private set; }
        #endregion

        OrderSplitData() { }
        public bool IsValid
        {
            get
            {
                var source = Source;
                var target = Target;

                // The source must hold an order and the target must be another real table; every
                // item must resolve.
                return source?.IsValid == true && source.Order != null && target?.IsValid == true && target.ID > 0 && target.ID != source.ID
                    && ItemIdentifiers != null && ItemIdentifiers.Length > 0 && Items.Length == ItemIdentifiers.Length;
            }
        }

        public Table Source
        {
            get { return BusinessEntity<Table, TableData>.Get(SourceIdentifier); }
        }

        public Table Target
        {
            get { return BusinessEntity<Table, TableData>.Get(TargetIdentifier); }
        }

        public OrderedItem[] Items
        {
            get { return BusinessEntity<OrderedItem, OrderedItemData>.Get(ItemIdentifiers); }
        }

        public OrderSplitData(Table source, Table target, OrderedItem[] items)
        {
            SourceIdentifier = source;
            TargetIdentifier = target;
            ItemIdentifiers = new Identifier[items?.Length ?? 0];
            for (int i = 0; i < ItemIdentifiers.Length; i++)
                ItemIdentifiers[i] = items[i];
        }
    }
}
