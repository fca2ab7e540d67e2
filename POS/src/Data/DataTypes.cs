/*
 * Numbers each kind of POS data from 0 to 15, with NoDataRequired at 0 meaning no data.
 */
using System;

namespace POS.Data
{
    [Flags]
    public enum DataTypes
    {
        NoDataRequired = 0,
        Staffs = 1,
        MenuItems = 2,
        MenuGroups = 3,
        Tables = 4,
        TableGroups = 5,
        TableLocks = 6,
        Orders = 7, 
        OrderedItems = 8, 
        Fees = 9, 
        Currencies = 10, 
        Configuration = 11,
        Notes = 12,
        Printers = 13,
        PrintingGroups = 14,
        QueuedOrders = 15,

        /// <summary>
        /// These singular names reuse the plural members' values, so DataTypes.Staff equals
        /// DataTypes.Staffs and ToString may give either name; Configuration and QueuedOrders have
        /// no singular name.
        /// </summary>
        Staff = Staffs,
        MenuItem = MenuItems,
        MenuGroup = MenuGroups,
        Table = Tables,
        TableGroup = TableGroups,
        TablesLockState = TableLocks,
        Order = Orders,
        OrderedItem = OrderedItems,
        Fee = Fees,
        Currency = Currencies,
        Note = Notes,
        Printer = Printers,
        PrintingGroup = PrintingGroups
    }
}
