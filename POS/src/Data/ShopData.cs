/*
 * Holds a snapshot of shop state as one serializable object: tables, orders, ordered items, fees,
 * menu, staff, currencies, notes, printers, printing groups and configuration, plus per-DataTypes
 * record indexes and update times. The ProtoMember numbers tag each field on the wire, and
 * ShopData_5_1_1014 uses the same numbers, differing only in its printer element type.
 */
namespace POS.Data
{
    using POS.Data.Synchronization;
    using ProtoBuf;
    using RMS.Data;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [ProtoContract]
    [DataContract]
    public class ShopData
    {
        /// <summary>
        /// Changing a member number would make bytes written earlier land in the wrong field or be
        /// skipped.
        /// </summary>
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
        [ProtoMember(8)]
        [DataMember]
        public StaffData[] Staffs { get; set; }
        [ProtoMember(9)]
        [DataMember]
        public CurrencyData[] Currencies { get; set; }
        [ProtoMember(10)]
        [DataMember]
        public NoteData[] Notes { get; set; }
        [ProtoMember(11)]
        [DataMember]
        public PrinterData[] Printers { get; set; }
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
        /// Private, so instances come only from Create; no array or dictionary is initialized, so
        /// every property starts null.
        /// </summary>
        private ShopData()
        {
        }

        public static ShopData Create()
        {
            return new ShopData();
        }
    }
}
