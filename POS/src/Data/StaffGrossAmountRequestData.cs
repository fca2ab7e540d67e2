/*
 * Carries a staff identifier and a time range as a serializable request whose values are fixed at
 * construction. The values are not checked, so FromTime may fall after ToTime.
 */
namespace POS.Data
{
    using POS.Data.Synchronization;
    using ProtoBuf;
    using RMS.Data;
    using System;
    using System.Runtime.Serialization;

    [ProtoContract]
    [DataContract]
    public class StaffGrossAmountRequestData
    {
        [ProtoMember(1)]
        [DataMember]
        public UInt64 StaffID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public DateTime FromTime { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public DateTime ToTime { get; private set; }

        /// <summary>
        /// Parameterless constructor for the serializers; other code must pass all three values.
        /// </summary>
        private StaffGrossAmountRequestData() { }

        public StaffGrossAmountRequestData(UInt64 staffID, DateTime fromTime, DateTime toTime)
        {
            this.StaffID = staffID;
            this.FromTime = fromTime;
            this.ToTime = toTime;
        }
    }
}
