/*
 * Records that a staff member logged in, as an ID and a time; both constructors set both fields.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class StaffLoginInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public ulong StaffID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public DateTime LoginTime { get; private set; }

       private StaffLoginInstruction() 
        {

        }

        /// <summary>
        /// A null staff gives StaffID 0; otherwise staff.ID is copied, so a staff with ID 42 gives
        /// StaffID 42. loginTime is kept as passed.
        /// </summary>
        public StaffLoginInstruction(StaffData staff, DateTime loginTime)
        {
            if (staff == null) StaffID = 0;
            else StaffID = staff.ID;
            LoginTime = loginTime;
        }

        public StaffLoginInstruction(ulong id, DateTime loginTime)
        {
            StaffID = id;
            LoginTime = loginTime;
        }
    }
}
