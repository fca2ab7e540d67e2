/*
 * Describes a fixed serializable layout of the shop snapshot. It matches ShopData member for
 * member, tags 1 to 15 included, except that Printers holds PrinterData_5_1_1014 elements. Because
 * it is marked obsolete with the error flag set, any compiled reference to it outside the class
 * itself fails to build.
 */
namespace POS.Data
{
    using POS.Data.Synchronization;
    using ProtoBuf;
    using RMS.Data;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <remarks>
    /// DO NOT MODIFY THIS CLASS
    /// This class is frozen to support backward compatiblity
    /// Use a new class for new version
    /// </remarks>
    [ProtoContract]
    [DataContract]
    [Obsolete("This class is deprecated. Use ShopData instead", true)]
    public class ShopData_5_1_1014
    {
        [ProtoMember(1)]
        [DataMember]
        public TableData[] Tables { get; set; }
        [ProtoMember(2)]
        [DataMember]
        public OrderData[] Orders { get; set; }
        [ProtoMember(3)]
        [DataMember]
        public OrderedItemData[] OrderedItems { get; set; }
        [ProtoMember(4)]
        [DataMember]
        public FeeData[] Fees { get; set; }
        [ProtoMember(5)]
        [DataMember]
        public MenuItemData[] MenuItems { get; set; }
        [ProtoMember(6)]
        [DataMember]
        public MenuGroupData[] MenuGroups { get; set; }
        [ProtoMember(7)]
        [DataMember]
        public TableGroupData[] TableGroups { get; set; }
        /// <summary>
        /// Staffs uses StaffData here, as ShopData does, unlike the ShopData_2_5 layouts, which use
        /// StaffData_4_0_1002.
        /// </summary>
        [ProtoMember(8)]
        [DataMember]
        public StaffData[] Staffs { get; set; }
        [ProtoMember(9)]
        [DataMember]
        public CurrencyData[] Currencies { get; set; }
        [ProtoMember(10)]
        [DataMember]
        public NoteData[] Notes { get; set; }
        /// <summary>
        /// The only field whose element type differs from ShopData; tag 11 is the same, so the
        /// field sits in the same wire position.
        /// </summary>
        [ProtoMember(11)]
        [DataMember]
        public PrinterData_5_1_1014[] Printers { get; set; }
        [ProtoMember(12)]
        [DataMember]
        public PrintingGroupData[] PrintingGroups { get; set; }
        [ProtoMember(13)]
        [DataMember]
        public ConfigurationData Configuration { get; set; }

        [ProtoMember(14)]
        [DataMember]
        public Dictionary<DataTypes, UInt64[]> ExistingRecords { get; set; }

        [ProtoMember(15)]
        [DataMember]
        public Dictionary<DataTypes, DateTime> LastDataUpdate { get; set; }

        /// <summary>
        /// Private, as in ShopData, so Create is the only public way to build an instance.
        /// </summary>
        private ShopData_5_1_1014()
        {
        }

        public static ShopData_5_1_1014 Create()
        {
            return new ShopData_5_1_1014();
        }
    }
}
