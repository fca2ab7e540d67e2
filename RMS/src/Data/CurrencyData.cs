/*
 * Describes a currency by identifier, name, conversion factor, display format and creation and
 * update times. Instances come only from the Create factory, and Clone also goes through Create,
 * so a copy carries every field, FormatString included.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace RMS.Data
{
    [ProtoContract]
    [DataContract]
    public class CurrencyData : IHistorical, IUniqueID, ICloneable<CurrencyData>
    {
        [ProtoMember(1)]
        [DataMember]
        public ulong ID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public string Name { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public decimal Conversion { get; private set; }

        [ProtoMember(4)]
        [DataMember]
        public DateTime CreationTime { get; private set; }

        [ProtoMember(5)]
        [DataMember]
        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Unlike the other properties, FormatString has a public setter, so it can change after
        /// creation.
        /// </summary>
        [ProtoMember(6)]
        [DataMember]
        public string FormatString { get; set; } 

        CurrencyData() : base() { }

        public static CurrencyData Create(ulong id, string name, decimal conversion, string formatString, DateTime creationTime, DateTime lastUpdate)
        {
            // A zero conversion yields null instead of an instance, so callers of both Create and
            // Clone must handle null. Negative factors are accepted.
            if (conversion == 0)
                return null;

            CurrencyData data = new CurrencyData();

            data.ID = id;
            data.Name = name;
            data.Conversion = conversion;
            data.CreationTime = creationTime;
            data.LastUpdate = lastUpdate;
            data.FormatString = formatString;
            return data;
        }

        /// <summary>
        /// Returns Name alone, which is null if Create was given null.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        public CurrencyData Clone()
        {
            return Create(ID, Name, Conversion, FormatString, CreationTime, LastUpdate);
        }
    }
}
