/*
 * Holds session state for an ordered item as IDs. Each related object is looked up by its ID each
 * time its property is read.
 */
using RMS.Data;
using RMS.Common;
using POS.Business;

namespace POS.Data
{
    /// <summary>
    /// This is a data bundle class which is used to carry ordered item session state.
    /// </summary>
    public class OrderedItemSessionData
    {
        public OrderedItemStates FinalizedState { get; internal set; }
        public ulong InitialWorkingAreaID { get; internal set; }
        /// <summary>
        /// Fetched by InitialWorkingAreaID on every read, so it reflects the current entity.
        /// </summary>
        public TableGroup InitialWorkingArea { get { return BusinessEntity<TableGroup, TableGroupData>.Get(InitialWorkingAreaID); } }

        public ulong LastServableTableID { get; internal set; }
        public Table LastServableTable { get { return BusinessEntity<Table, TableData>.Get(LastServableTableID); } }

        public ulong LastServableOrderID { get; internal set; }
        /// <summary>
        /// Resolves through Order.GetSessionData rather than the entity store.
        /// </summary>
        public OrderSessionData LastServableOrder { get { return Order.GetSessionData(LastServableOrderID); } }

        public string NoteText { get; internal set; }

        /// <summary>
        /// Internal constructor, so code outside the assembly cannot create instances.
        /// </summary>
        internal OrderedItemSessionData() { }
    }
}
