namespace POS.Data
{
    using POS.Data.Synchronization;
    using ProtoBuf;
    using RMS.Data;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>Represents the state of POS at a point of time</summary>
    /// <remarks>
    /// DO NOT MODIFY THIS CLASS
    /// This class should be frozen to support backward compatiblity for POS version 2.5.1003 and older
    /// Use a new class, for example ShopData_2_5_1004, for new version 
    /// Apply the [ObsoleteAttribute] to this class to disable its use because all of this class data is contained in the newer version of component this class represents.
    /// This class is now deprecated. Use <see cref="ShopData"/> instead.
    /// </remarks>
    [ProtoContract]
    [DataContract]
    [Obsolete("This class is deprecated. use ShopData instead.", true)]
    public class ShopData_2_5_1003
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
        /// Staff and printer entries use their older frozen types, which makes this contract differ
        /// from ShopData.
        /// </summary>
        [ProtoMember(8)]
        [DataMember]
        public StaffData_4_0_1002[] Staffs { get; set; }
        [ProtoMember(9)]
        [DataMember]
        public CurrencyData[] Currencies { get; set; }
        [ProtoMember(10)]
        [DataMember]
        public NoteData[] Notes { get; set; }
        [ProtoMember(11)]
        [DataMember]
        public PrinterData_2_5_1003[] Printers { get; set; }
        [ProtoMember(12)]
        [DataMember]
        public PrintingGroupData[] PrintingGroups { get; set; }
        [ProtoMember(13)]
        [DataMember]
        public ConfigurationData Configuration { get; set; }

        /// <summary>
        /// This version carries no LastDataUpdate member, so tag 15 is absent from its payloads.
        /// </summary>
        [ProtoMember(14)]
        [DataMember]
        public Dictionary<DataTypes, UInt64[]> ExistingRecords { get; set; }

        private ShopData_2_5_1003()
        {
        }

        public static ShopData_2_5_1003 Create()
        {
            return new ShopData_2_5_1003();
        }
    }
}
