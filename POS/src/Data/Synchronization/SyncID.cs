/*
 * Identifies a sync package by shop and package number, and gives it an ordering and a dotted text
 * form that can be parsed back.
 */
namespace POS.Data.Synchronization
{
    using ProtoBuf;
    using System;
    using System.Runtime.Serialization;

    [ProtoContract]
    [DataContract]
    public class SyncID : IComparable<SyncID>
    {
        [ProtoMember(1)]
        [DataMember]
        public UInt64 ShopID { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public UInt64 PackageID { get; private set; }

        private SyncID()
        { }

        public SyncID(UInt64 shopID, UInt64 packageID)
        {
            this.ShopID = shopID;
            this.PackageID = packageID;
        }

        /// <summary>
        /// Orders by ShopID first, then by PackageID: 3.10 sorts after 3.2 because 10 &gt; 2, and
        /// 4.1 sorts after both.
        /// </summary>
        public int CompareTo(SyncID otherID)
        {
            if (this.ShopID > otherID.ShopID) return 1;
            else if (this.ShopID < otherID.ShopID) return -1;
            else if (this.PackageID > otherID.PackageID) return 1;
            else if (this.PackageID < otherID.PackageID) return -1;
            else return 0;
        }

        public override string ToString()
        {
            // Writes "ShopID.PackageID", for example "5.42".
            return this.ShopID + "." + this.PackageID;
        }

        public static SyncID Parse(string id)
        {
            var vars = id.Split('.');

            // Splitting "5.42" gives ShopID 5 and PackageID 42, and parts after a second dot are
            // ignored. Text with no dot throws IndexOutOfRangeException, and a non-numeric part
            // makes UInt64.Parse throw.
            return new SyncID(UInt64.Parse(vars[0]), UInt64.Parse(vars[1]));
        }
    }
}
