using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry order session state.
    /// </summary>
    public class OrderSessionData
    {
        /// <summary>
        /// Per-session state kept for an order; it is not serialized.
        /// </summary>
        public string NoteText { get; internal set; }

        public ulong LastStaffID { get; internal set; }
        public Staff LastStaff { get { return BusinessEntity<Staff, StaffData>.Get(LastStaffID); } }
    }
}
