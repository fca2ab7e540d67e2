/*
 * Records that a staff member logged out, as a staff ID in protobuf field 1 and a time in field 2.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;

namespace POS.Data.Synchronization
{
    [ProtoContract]
    [DataContract]
    public class StaffLogoutInstruction : SyncInstruction
    {
        [ProtoMember(1)]
        [DataMember]
        public ulong StaffID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public DateTime LogoutTime { get; private set; }

        private StaffLogoutInstruction() 
        {

        }

        /// <summary>
        /// Takes the ID from the staff object, or 0 when it is null, so a null staff gives 0 rather
        /// than a NullReferenceException.
        /// </summary>
        public StaffLogoutInstruction(StaffData staff, DateTime logoutTime)
        {
            if (staff == null) StaffID = 0;
            else StaffID = staff.ID;
            LogoutTime = logoutTime;
        }

        public StaffLogoutInstruction(ulong id, DateTime logoutTime)
        {
            StaffID = id;
            LogoutTime = logoutTime;
        }
    }
}
