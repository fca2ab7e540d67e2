using System.Runtime.Serialization;
using ProtoBuf;
using RMS.Data;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry a staff login or logout of a client between parties benefiting from special ProtoBuf mechanism for faster performance with limited volume of data transferred. It also benefits from DataContract binary serializable format.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class StaffRegistrationData
    {
        #region DATA MEMBERS
        /// <summary>
        /// The ID the host gave the client; a null staff logs the client's staff out.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public int ClientID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public Identifier StaffIdentifier { get; private set; }
        #endregion

        StaffRegistrationData() { }

        public Staff Staff
        {
            get { return StaffIdentifier == null ? null : BusinessEntity<Staff, StaffData>.Get(StaffIdentifier); }
        }

        public StaffRegistrationData(int clientID, Staff staff)
        {
            ClientID = clientID;
            StaffIdentifier = staff;
        }
    }
}
