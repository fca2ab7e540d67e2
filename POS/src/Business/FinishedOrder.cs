/*
 * Models a completed order with its items, applied fees and a display name. It fetches or reprints
 * such orders by sending named requests through Client.RequestRMS. Lookups go by day: the list of
 * days, a count for one day, and a page of orders chosen by limit and offset. Each request passes
 * a fallback value, and null array responses are replaced with empty arrays.
 */
using System;
using POS.Net;
using POS.Data;
using RMS.Data;
using Shark.Runtime;
using System.Runtime.Serialization;
using ProtoBuf;

namespace POS.Business
{
    #region Model
    [ProtoContract, DataContract]
    public class FinishedOrder
    {
        /// <summary>
        /// These numbers are the protocol buffer field tags, and changing one breaks reading data
        /// serialized with the old tags.
        /// </summary>
        [ProtoMember(1), DataMember] public OrderData Order { get; private set; }
        [ProtoMember(2), DataMember] public OrderedItemData[] Items { get; private set; }
        [ProtoMember(3), DataMember] public AppliedFee[] Fees { get; private set; }
        [ProtoMember(4), DataMember] public string FriendlyName { get; private set; }

        private FinishedOrder() { }

        public static DateTime[] AllDays
        {
            get
            {
                var r = Client.RequestRMS<string, DateTime[]>("POS.Order.Finished.Days_5_0_1000", string.Empty, new DateTime[0]);
                return r == null ? new DateTime[0] : r;
            }
        }

        public static int Count(DateTime day) { return Client.RequestRMS<DateTime, int>("POS.Order.Finished.Count_5_0_1000", day, 0); }
        public static FinishedOrder[] Get(DateTime day, int limit, int offset)
        {
            var r = Client.RequestRMS<FinishedOrderQueryData, FinishedOrder[]>("POS.Order.Finished.Get_5_0_1000", new FinishedOrderQueryData(day, limit, offset), new FinishedOrder[0]);
            return r == null ? new FinishedOrder[0] : r;
        }
        /// <summary>
        /// The order is identified to the service only by its FriendlyName.
        /// </summary>
        public bool Reprint() { return Client.RequestRMS<string, bool>("POS.Order.Finished.Print_5_0_1000", this.FriendlyName, false); }
        public void ReprintASync(AsyncOperationCallback<bool> handler = null, object state = null) { Client.RequestRMSASync<string, bool>("POS.Order.Finished.Print_5_0_1000", this.FriendlyName, false, handler, state); }

        public override string ToString() { return FriendlyName; }

        /// <summary>
        /// Returns null when the name, order or item list is null; a null fee list is accepted. The
        /// setters are private, so outside deserialization this method is the only way to fill an
        /// instance.
        /// </summary>
        public static FinishedOrder Create(string friendlyName, OrderData order, OrderedItemData[] items, AppliedFee[] fees)
        {
            if (friendlyName == null || order == null || items == null) return null;

            var r = new FinishedOrder();

            r.FriendlyName = friendlyName;
            r.Order = order;
            r.Items = items;
            r.Fees = fees;

            return r;
        }
        #endregion
    }
}
