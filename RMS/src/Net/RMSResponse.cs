/*
 * The envelope that standard handlers return: a result code plus an optional payload of any type.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace RMS.Net
{
    [ProtoContract]
    [DataContract]
    public sealed class RMSResponse<T>
    {
        [ProtoMember(1)]
        [DataMember]
        public RMSRequestResult Result { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public T Data { get; private set; }

        public RMSResponse() : base() { }

        public RMSResponse(RMSRequestResult result, T data) : base()
        {
            Result = result;
            Data = data;
        }

        /// <summary>
        /// Used for failure codes. Data stays at default(T), which is null for reference types, so
        /// read Result before Data.
        /// </summary>
        public RMSResponse(RMSRequestResult result) : base()
        {
            Result = result;
            Data = default(T);
        }
    }
}
