/*
 * Carries a paged query for finished orders on one day, in both ProtoBuf and DataContract form.
 * Limit and Offset pass through unchanged.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    [ProtoContract]
    [DataContract]
    public class FinishedOrderQueryData
    {
        [ProtoMember(1)]
        [DataMember]
        public DateTime Day { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public int Limit { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public int Offset { get; private set; }

        /// <summary>
        /// Parameterless constructor kept private for the serializers.
        /// </summary>
        FinishedOrderQueryData() { }
        public FinishedOrderQueryData(DateTime day, int limit, int offset)
        {
            Day = day;
            Limit = limit;
            Offset = offset;
        }
    }
}
