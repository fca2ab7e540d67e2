/*
 * Holds a menu group's ID, name and timestamps as a record with private setters, serializable by
 * both protobuf-net and DataContract. Create fills a fresh instance field by field, and Clone
 * simply calls Create with the current values.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold menu group information.
    /// </summary>
    [ProtoContract, DataContract]
    public class MenuGroupData : IHistorical, IUniqueID, ICloneable<MenuGroupData>
    {
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }
        [ProtoMember(2), DataMember]
        public string Name { get; private set; }
        [ProtoMember(3), DataMember]
        public DateTime CreationTime { get; private set; }
        [ProtoMember(4), DataMember]
        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Private so Create is the only construction path besides deserialization.
        /// </summary>
        private MenuGroupData() { }

        public static MenuGroupData Create(ulong id, string name, DateTime creationTime, DateTime lastUpdate)
        {
            var groud = new MenuGroupData();
            groud.ID = id;
            groud.Name = name;
            groud.CreationTime = creationTime;
            groud.LastUpdate = lastUpdate;
            return groud;
        }
        public MenuGroupData Clone()
        {
            return Create(this.ID, this.Name, this.CreationTime, this.LastUpdate);
        }
    }
}
