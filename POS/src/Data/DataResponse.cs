/*
 * Carries several kinds of data in one serializable response, each stored as serialized bytes
 * under an integer type identifier together with its existing indexes and last-modified UTC time.
 * Set serializes an object and fills all three dictionaries under one identifier. GetData turns
 * those bytes back into an object using the type that DataResponseCompatibleAttribute registered
 * for the identifier. That registry is static and shared by every response.
 */
namespace POS.Data
{
    using POS.Data.Synchronization;
    using ProtoBuf;
    using RMS.Common;
    using RMS.Data;
    using Shark.Components;
    using Shark.Runtime.Serialization;
    using Serializer = Shark.Runtime.Serialization.Serializer;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;

    [ProtoContract]
    [DataContract]
    public class DataResponse
    {
        /// <summary>
        /// Serialized bytes per type identifier; the three dictionaries have no public accessor and
        /// are reached only through the methods below.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        Dictionary<Int32, Byte[]> Data { get; set; }
        [ProtoMember(2)]
        [DataMember]
        Dictionary<Int32, UInt64[]> ExistingIndexes { get; set; }
        [ProtoMember(3)]
        [DataMember]
        Dictionary<Int32, DateTime> LastModifiedUtc { get; set; }
        /// <summary>
        /// Creates a new instance of <see cref="DataResponse"/>.
        /// </summary>
        public DataResponse()
        {
            Data = new Dictionary<Int32, Byte[]>();
            ExistingIndexes = new Dictionary<Int32, UInt64[]>();
            LastModifiedUtc = new Dictionary<Int32, DateTime>();
        }

        public Object GetData(Int32 typeIdentifier)
        {
            // Returns null when no bytes were set for the identifier; the null-conditional also
            // covers a dictionary left null.
            if (!(Data?.ContainsKey(typeIdentifier) ?? false)) return null;

            Type type = null;

            lock (DataResponseCompatibleAttribute._Registered)
            {
                if (DataResponseCompatibleAttribute._Registered.ContainsKey(typeIdentifier))
                    type = DataResponseCompatibleAttribute._Registered[typeIdentifier];
            }

            // An identifier that has bytes but no registered type also yields null.
            if (type == null) return null;


            try
            {
                // A SerializationException yields null instead of propagating; other exception
                // types still propagate.
                return Serializer.Default.Deserialize(new MemoryStream(Data[typeIdentifier]), type);
            }
            catch (SerializationException)
            {
                return null;
            }
        }
        public UInt64[] GetExistingIndexes(Int32 typeIdentifier)
        {
            if (!(ExistingIndexes?.ContainsKey(typeIdentifier) ?? false)) return null;

            return ExistingIndexes[typeIdentifier];
        }
        public DateTime GetLastModifiedUtc(Int32 typeIdentifier)
        {
            // A missing identifier falls back to GlobalSettings.BeginOfTime rather than throwing.
            if (!(LastModifiedUtc?.ContainsKey(typeIdentifier) ?? false)) return GlobalSettings.BeginOfTime;

            return LastModifiedUtc[typeIdentifier];
        }
        public Boolean Set(Int32 typeIdentifier, Object data, UInt64[] existingIndexes, DateTime lastModifiedUtc)
        {
            MemoryStream stream = new MemoryStream();

            try
            {
                // Serializing comes first, so a SerializationException returns false and leaves
                // any earlier entries for this identifier unchanged.
                Serializer.Default.Serialize(stream, data);

                // Setting an identifier again replaces its bytes, indexes and time together.
                Data[typeIdentifier] = stream.ToArray();
                ExistingIndexes[typeIdentifier] = existingIndexes;
                LastModifiedUtc[typeIdentifier] = lastModifiedUtc;

                stream.Close();

                return true;
            }
            catch (SerializationException)
            {
                stream.Close();

                return false;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DataResponseCompatibleAttribute : SharkComponentAttribute
    {
        /// <summary>
        /// Shared by all responses and locked on itself; a later attribute with the same identifier
        /// replaces the earlier type without error.
        /// </summary>
        internal static Dictionary<Int32, Type> _Registered = new Dictionary<Int32, Type>();

        public DataResponseCompatibleAttribute(Int32 identifier, Type dataType)
        {
            lock (_Registered)
                _Registered[identifier] = dataType;
        }
    }
}
