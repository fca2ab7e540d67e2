/*
 * Carries a request for an application binary, identified by name, platform and version, with two
 * 64-bit values, Offset and Limit. It is a protobuf contract whose properties are set only by the
 * public constructor or by deserialization.
 */
using ProtoBuf;
using System;

namespace RMS.Data
{
    [ProtoContract]
    public class AppBinaryRequestData
    {
        [ProtoMember(1)]
        public string Name { get; private set; }

        [ProtoMember(2)]
        public OS OS { get; private set; }

        [ProtoMember(3)]
        public string Version { get; private set; }

        [ProtoMember(4)]
        public Int64 Offset { get; private set; }

        [ProtoMember(5)]
        public Int64 Limit { get; private set; }

        /// <summary>
        /// protobuf-net can call this private parameterless constructor when deserializing.
        /// </summary>
        AppBinaryRequestData() : base() { }

        public AppBinaryRequestData(string name, OS os, string version, Int64 offset, Int64 limit) : base()
        {
            Name = name;
            OS = os;
            Version = version;
            Offset = offset;
            Limit = limit;
        }

        public string FileName
        {
            get
            {
                // The file extension follows the platform. Version "1.2" gives "1.2.apk" for
                // Android, "1.2.zip" for WindowsPC and "1.2.bin" for any other OS value.
                switch (OS)
                {
                    case OS.Android: return Version + ".apk";
                    case OS.WindowsPC: return Version + ".zip";
                    default: return Version + ".bin";
                }
            }
        }
    }
}
