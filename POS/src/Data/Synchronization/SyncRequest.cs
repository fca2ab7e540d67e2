namespace POS.Data.Synchronization
{
    using ProtoBuf;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>Represents synchronization request that need to transfer between Host and Client</summary>
    [ProtoContract]
    [DataContract]
    public class SyncRequest
    {
        /// <summary>
        /// Waiting package numbers listed per key, together with packages being sent and the
        /// sender's application version.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public Dictionary<UInt64, List<UInt64>> WaitingPackages { get; private set; }
        [ProtoMember(2)]
        [DataMember]
        public SyncInstructionPackage[] InstructionPackages { get; private set; }

        [ProtoMember(3)]
        [DataMember]
        public string ApplicationVersion { get; private set; }

        private SyncRequest() { }

        /// <summary>
        /// Construct new instance of <see cref="SyncRequest"/>
        /// </summary>
        /// <param name="applicationVersion">Application version</param>
        /// <param name="waitingPackages">Waiting packages</param>
        /// <param name="instructionPackages">Sync Instruction packages</param>
        public SyncRequest(string applicationVersion, Dictionary<UInt64, List<UInt64>> waitingPackages, SyncInstructionPackage[] instructionPackages)
        {
            this.WaitingPackages = waitingPackages;
            this.InstructionPackages = instructionPackages;
            this.ApplicationVersion = applicationVersion;
        }
    }
}
