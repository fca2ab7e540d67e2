using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry orders merge data between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class OrderMergeData
    {
        #region DATA MEMBERS
        /// <summary>
        /// The source order's items go into the target order.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Identifier SourceIdentifier { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public Identifier TargetIdentifier { get; private set; }
        #endregion

        OrderMergeData() { }
        public bool IsValid
        {
            get
            {
                var source = BusinessEntity<Order, OrderData>.Get(SourceIdentifier);
                var target = BusinessEntity<Order, OrderData>.Get(TargetIdentifier);

                // Both orders must be on tables with IDs above zero, be valid, and be two
                // different orders.
                return source?.TableID > 0 && target?.TableID > 0 && source.IsValid && target.IsValid && source.ID != target.ID;
            }
        }

        public Order Source
        {
            get { return BusinessEntity<Order, OrderData>.Get(SourceIdentifier); }
        }

        public Order Target
        {
            get { return BusinessEntity<Order, OrderData>.Get(TargetIdentifier); }
        }

        public OrderMergeData(Order source, Order target)
        {
            SourceIdentifier = source;
            TargetIdentifier = target;
        }
    }
}
