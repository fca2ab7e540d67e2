using System.Net.Sockets;

using Shark.Net.Data;
using ProtoBuf;
using Shark.Net;

namespace RMS.Runtime
{
    /// <summary>
    /// Defines an operator system, current supported OS are Windows PC and Android.
    /// This value is used when communicating with the Server.
    /// </summary>
    [ProtoContract]
    public enum Platforms
    {
        /// <summary>
        /// Unknown Operation System
        /// </summary>
        Unknown,

        /// <summary>
        /// Windows PC
        /// </summary>
        WindowsPC,

        /// <summary>
        /// Android
        /// </summary>
        Android
    }
}
