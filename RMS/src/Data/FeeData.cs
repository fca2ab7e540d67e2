/*
 * Holds one fee definition as a record that both protobuf-net and DataContract serialization can
 * round-trip. Every setter is private, so values enter only through Create or deserialization.
 * Create passes its fifteen arguments unchanged to the private constructor, with no range checks
 * on months, days or hours. Clone builds a new instance the same way, passing FixedValue through
 * Price.Clone while every other value is copied as it stands.
 */
using System;
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Data
{
    /// <summary>
    /// A data structure to hold fee information.
    /// </summary>
    [ProtoContract, DataContract]
    public class FeeData : IHistorical, IUniqueID, ICloneable<FeeData>
    {
        /// <summary>
        /// The ProtoMember numbers are the protobuf wire tags, so changing or reusing one stops
        /// data serialized under the old numbers from reading back into the same properties.
        /// </summary>
        [ProtoMember(1), DataMember]
        public ulong ID { get; private set; }
        [ProtoMember(2), DataMember]
        public string Name { get; private set; }
        [ProtoMember(3), DataMember]
        public uint GroupIndex { get; private set; }
        [ProtoMember(4), DataMember]
        public FeeTypes Type { get; private set; }
        [ProtoMember(5), DataMember]
        public decimal PercentageValue { get; private set; }
        [ProtoMember(6), DataMember]
        public Price FixedValue { get; private set; }
        [ProtoMember(7), DataMember]
        public uint StartMonth { get; private set; }
        [ProtoMember(8), DataMember]
        public uint EndMonth { get; private set; }
        [ProtoMember(9), DataMember]
        public uint StartDay { get; private set; }
        [ProtoMember(10), DataMember]
        public uint EndDay { get; private set; }
        /// <summary>
        /// StartHour and EndHour are doubles, so fractional hour values can be stored, unlike the
        /// whole-number month and day fields.
        /// </summary>
        [ProtoMember(11), DataMember]
        public double StartHour { get; private set; }
        [ProtoMember(12), DataMember]
        public double EndHour { get; private set; }
        [ProtoMember(13), DataMember]
        public WeekDays ApplyingDays { get; private set; }

        [ProtoMember(14), DataMember]
        public DateTime CreationTime { get; private set; }
        [ProtoMember(15), DataMember]
        public DateTime LastUpdate { get; private set; }

        /// <summary>
        /// Kept private so outside code must use Create; it is the parameterless constructor left
        /// for deserialization.
        /// </summary>
        private FeeData() { }
        /// <summary>
        /// The parameter order puts type before groupIndex, which differs from the tag order, so
        /// callers must follow this signature rather than the property layout.
        /// </summary>
        private FeeData(
            ulong id,
            string name,
            FeeTypes type,
            uint groupIndex,
            decimal percentageValue,
            Price fixedValue,
            uint startMonth,
            uint endMonth,
            uint startDay,
            uint endDay,
            double startHour,
            double endHour,
            WeekDays applyingDays,
            DateTime creationTime,
            DateTime lastUpdate)
        {
            this.ID = id;
            this.Name = name;
            this.PercentageValue = percentageValue;
            this.FixedValue = fixedValue;
            this.GroupIndex = groupIndex;
            this.StartMonth = startMonth;
            this.EndMonth = endMonth;
            this.StartDay = startDay;
            this.EndDay = endDay;
            this.StartHour = startHour;
            this.EndHour = endHour;
            this.Type = type;
            this.ApplyingDays = applyingDays;
            this.CreationTime = creationTime;
            this.LastUpdate = lastUpdate;
        }

        /// <summary>
        /// The only public way to build a FeeData; nothing is validated, so a StartMonth of 0 or an
        /// EndHour below StartHour is stored exactly as given.
        /// </summary>
        public static FeeData Create(
            ulong id,
            string name,
            FeeTypes type,
            uint groupIndex,
            decimal percentageValue,
            Price fixedValue,
            uint startMonth,
            uint endMonth,
            uint startDay,
            uint endDay,
            double startHour,
            double endHour,
            WeekDays applyingDays,
            DateTime creationTime,
            DateTime lastUpdate)
        {
            return new FeeData(
                id,
                name,
                type,
                groupIndex,
                percentageValue,
                fixedValue,
                startMonth,
                endMonth,
                startDay,
                endDay,
                startHour,
                endHour,
                applyingDays,
                creationTime,
                lastUpdate);
        }
        public FeeData Clone()
        {
            // FixedValue goes through Price.Clone, while strings, numbers, enums and dates are
            // passed across directly.
            return new FeeData(
                this.ID,
                this.Name,
                this.Type,
                this.GroupIndex,
                this.PercentageValue,
                Price.Clone(this.FixedValue),
                this.StartMonth,
                this.EndMonth,
                this.StartDay,
                this.EndDay,
                this.StartHour,
                this.EndHour,
                this.ApplyingDays,
                this.CreationTime,
                this.LastUpdate);
        }
    }
}
