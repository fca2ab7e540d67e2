/*
 * Describes one menu item as a record with private setters, serializable by both protobuf-net and
 * DataContract. It holds the item's group and printing group, whether it is scalable, its price,
 * SKU and processing time. Create assigns every field on a new instance without validation. Clone
 * rebuilds the item through Create, routing Price through Price.Clone and copying the rest
 * directly.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold menu item information.
    /// </summary>
    [ProtoContract, DataContract]
    public class MenuItemData : IHistorical, IUniqueID, ICloneable<MenuItemData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }
        [ProtoMember(2), DataMember]
        public string Name { get; private set; }
        /// <summary>
        /// MenuGroupID and PrintingGroupID are plain IDs; nothing here checks that a matching group
        /// exists.
        /// </summary>
        [ProtoMember(3), DataMember]
        public ulong MenuGroupID { get; private set; }
        [ProtoMember(4), DataMember]
        public ulong PrintingGroupID { get; private set; }
        [ProtoMember(5), DataMember]
        public bool Scalable { get; private set; }
        [ProtoMember(6), DataMember]
        public Price Price { get; private set; }
        [ProtoMember(7), DataMember]
        public string SKU { get; private set; }
        [ProtoMember(8), DataMember]
        public uint ProcessingTime { get; private set; }

        [ProtoMember(9), DataMember]
        public DateTime CreationTime { get; private set; }
        [ProtoMember(10), DataMember]
        public DateTime LastUpdate { get; private set; }

        private MenuItemData() { }

        /// <summary>
        /// The parameters run id, sku, name, which is not the tag order (name is tag 2, SKU tag 7),
        /// so arguments must follow this signature. The group IDs are stored as given.
        /// </summary>
        public static MenuItemData Create(
            ulong id, 
            string sku,
            string name,
            ulong group,
            ulong printingGroup,
            bool scalable,
            Price price,
            uint processingTime,
            DateTime creationTime, 
            DateTime lastUpdate)
        {
            var item = new MenuItemData();
            item.ID = id;
            item.SKU = sku;
            item.Name = name;
            item.MenuGroupID = group;
            item.PrintingGroupID = printingGroup;
            item.Scalable = scalable;
            item.Price = price;
            item.ProcessingTime = processingTime;
            item.CreationTime = creationTime;
            item.LastUpdate = lastUpdate;
            return item;
        }
        public MenuItemData Clone()
        {
            // Only Price is deep-copied through its helper; the strings and numbers are passed as
            // they stand.
            return Create(
                this.ID,
                this.SKU,
                this.Name,
                this.MenuGroupID,
                this.PrintingGroupID,
                this.Scalable,
                Price.Clone(this.Price),
                this.ProcessingTime,
                this.CreationTime,
                this.LastUpdate);
        }
    }
}
