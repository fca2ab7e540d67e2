/*
 * Describes an application build by its size, version and platform, as a protobuf contract whose
 * values are set only at construction or deserialization.
 */
using ProtoBuf;
using System;

namespace RMS.Data
{
    [ProtoContract]
    public class AppInfoResponseData
    {
        [ProtoMember(1)]
        public Int64 Size { get; private set; }

        [ProtoMember(2)]
        public string Version { get; private set; }

        [ProtoMember(3)]
        public OS OS { get; private set; }

        AppInfoResponseData() : base() { }

        public AppInfoResponseData(Int64 size, string version, OS platform) : base()
        {
            this.Size = size;
            this.Version = version;
            this.OS = platform;
        }

        /// <summary>
        /// Uses the same platform-to-extension mapping as AppBinaryRequestData.FileName. Keep the
        /// two in step if either changes, or the two types will name the same build differently.
        /// </summary>
        public string FileName
        {
            get
            {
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
