/*
 * Enumerations shared across the data model for states, actions, permissions, print options and
 * calendar units. Many enums end with alias names that reuse an earlier member's value, so
 * different names compare equal and Enum.ToString on such a value may print any of them. Enums
 * marked [Flags] hold bit masks meant to be combined with | and tested with &; the plain ones
 * number their members implicitly from zero, so their order fixes the values.
 */
using System;

namespace RMS.Data
{
    public enum Alignment
    {
        Near,
        Center,
        Far,

        MiddleLeft = Near,
        MiddleCenter = Center,
        MiddleRight = Far
    }

    public enum CapitalState
    {
        Unknown,
        Active,
        Inactive
    }

    public enum CurrencyState
    {
        Unknown,
        Active,
        Inactive
    }

    public enum FeeState
    {
        Unknown,
        Active,
        Inactive
    }

    /// <summary>
    /// Each fee value pairs a target bit (Item or Order) with a placement bit (BeforeExtraFee or
    /// AfterExtraFee); every named combination below is an alias of one of four sums.
    /// </summary>
    [Flags]
    public enum FeeTypes
    {
        Unknown = 0,
        Item = 1,
        Order = 2,
        AfterExtraFee = 4,
        BeforeExtraFee = 8,

        // Fees applied before the item's or order's own extra fee and discount, and after them
        ItemFlatIncrease = Item | BeforeExtraFee,
        /// <summary>
        /// DItemFee and ItemDiscount equal ItemFlatIncrease, 1 | 8 = 9, so (fee &amp;
        /// FeeTypes.Item) != 0 holds for them as for every item fee.
        /// </summary>
        DItemFee = ItemFlatIncrease,
        ItemDiscount = ItemFlatIncrease,
        /// <summary>
        /// ItemFlatCut is 1 | 4 = 5, the same value as XItemFee and ItemExtra.
        /// </summary>
        ItemFlatCut = Item | AfterExtraFee,
        XItemFee = ItemFlatCut,
        ItemExtra = ItemFlatCut,
        /// <summary>
        /// OrderFlatIncrease is 2 | 8 = 10; DFee and OrderDiscount are that same value.
        /// </summary>
        OrderFlatIncrease = Order | BeforeExtraFee,
        DFee = OrderFlatIncrease,
        OrderDiscount = OrderFlatIncrease,
        /// <summary>
        /// OrderFlatCut is 2 | 4 = 6, also reached through XFee, OrderExtra and DELIVERY_PLACE, so
        /// none of these can be told apart at run time.
        /// </summary>
        OrderFlatCut = Order | AfterExtraFee,
        XFee = OrderFlatCut,
        OrderExtra = OrderFlatCut,
        DELIVERY_PLACE = OrderFlatCut,

        // Every item fee, or every order fee
        ItemExFee = Item,
        /// <summary>
        /// The names from ItemExFee on carry only the target bit, so a check like fee ==
        /// PerItemOrder matches just a bare Item value (1), not 5 or 9.
        /// </summary>
        OrderedItem = Item,
        PerItemOrder = Item,
        XTotalFee = Order,
        PerOrder = Order
    }

    public enum InventoryIEState
    {
        Unknown,
        Editable,
        Canceled,
        Confirmed,
        Locked
    }

    /// <summary>
    /// Direction bits (Import, Export) combine with counterpart bits, e.g. Import | ShopPartner =
    /// 5; Unknown is zero, so HasFlag(Unknown) is true for every value.
    /// </summary>
    [Flags]
    public enum InventoryIETypes
    {
        Unknown = 0,
        Import = 1,
        Export = 2,
        ShopPartner = 4,
        VOCPartner = 8,
        InventoryPartner = 16,
        Disposal = 32,
        Return = 64
    }

    public enum InventoryItemTerms
    {
        Unknown,
        Long,
        Short
    }

    public enum InventoryItemTypes
    {
        Unknown,
        Product,
        Asset,
        Ingredient
    }

    public enum InventoryStates
    {
        Unknown,
        Active,
        Inactive
    }

    /// <summary>
    /// Base actions take implicit values 0 to 11 in declaration order; inserting one before
    /// ChangeStates shifts every later value and each alias tied to it.
    /// </summary>
    public enum OrderActions
    {
        AddItems,
        RemoveItems,
        Create,
        UpdateFees,
        UpdateNotes,
        Move,
        Merge,
        Split,
        Cancel,
        Finish,
        ChangeValue,
        ChangeStates,

        /// <summary>
        /// Aliases are the same constants as their targets, so a switch can't carry case labels for
        /// both Add and AddItems; the compiler rejects the duplicate.
        /// </summary>
        Created = Create,
        Add = AddItems,
        ItemChange = AddItems,
        ItemCountChanged = AddItems,
        ItemsRemoved = RemoveItems,
        ExtraFee = UpdateFees,
        FeeChanged = UpdateFees,
        NoteChanged = UpdateNotes,
        Moved = Move,
        MoveDown = Move,
        Transfer = Move,
        Merged = Merge,
        Selected = Split,
        Received = Split,
        Settled = Split,
        Checkout = Finish,
        Complete = Finish,
        Alter = ChangeValue,
        AlterRequest = ChangeValue,
        Access = ChangeStates,
        Update = ChangeStates,
        StateChanged = ChangeStates,
        Print = ChangeStates,
        Order = ChangeStates,
        Reopen = ChangeStates,
        DeliverringFlagChanged = ChangeStates
    }

    /// <summary>
    /// Each state is its own bit from 1 to 16777216, so an order can hold many at once, e.g.
    /// Serving | Printed = 131073.
    /// </summary>
    [Flags]
    public enum OrderStates
    {
        Unknown = 0,
        Serving = 1,
        Moved = 2,
        Canceled = 4,
        Merged = 8,
        Splitted = 16,
        Finished = 32,
        FeeApplied = 64,
        ItemAdded = 128,
        ItemRemoved = 256,
        ValueChanged = 512,
        Lost = 1024,
        Online = 2048,
        Waiting = 4096,
        Delivering = 8192,
        Accepted = 16384,
        Paid = 32768,

        Priority = 65536,
        Printed = 131072,
        IsLocked = 262144,
        Served = 524288,
        Unserved = 1048576,
        ServiceRequired = 2097152,
        NeedsStaffServe = 4194304,
        Empty = 8388608,
        QontractBlocked = 16777216,

        /// <summary>
        /// None and Normal are zero; HasFlag with any zero-valued member returns true, so test them
        /// with == instead.
        /// </summary>
        None = Unknown,
        Normal = Unknown,
        Cancelled = Canceled,
        // An order that is paid or closed no longer holds its table
        CheckedOut = Paid | Finished,
        /// <summary>
        /// CheckedOut, above, is Paid | Finished = 32800, so HasFlag(CheckedOut) needs both bits;
        /// Completed, Closed and IsSettled are only the Finished bit (32).
        /// </summary>
        Completed = Finished,
        Closed = Finished,
        IsSettled = Finished,
        /// <summary>
        /// IsClosed is the Splitted bit (16), not Finished, so it is a different value from Closed.
        /// </summary>
        IsClosed = Splitted,
        IsMoved = Moved,
        IsMerged = Merged,
        IsOpen = Serving,
        IsReceived = ItemAdded,
        Queued = Waiting,
        Marked = Accepted,
        Delivered = Delivering,
        FeeChanged = FeeApplied,
        ExtraFeeModified = FeeApplied,
        ItemsChanged = ItemAdded,
        ItemFormChanged = ItemAdded,
        Modified = ValueChanged,
        Altered = ValueChanged
    }

    /// <summary>
    /// Base actions run from 0 for Create to 8 for ChangeOrder, and every later name is an alias of
    /// one of them.
    /// </summary>
    public enum OrderedItemActions
    {
        Create,
        Cancel,
        Move,
        UpdateFees,
        UpdateNotes,
        AddStates,
        Finish,
        UpdateScale,
        ChangeOrder,

        Add = Create,
        Order = Create,
        ItemOrderred = Create,
        Reorder = Create,
        Delete = Cancel,
        Moved = Move,
        ItemMoved = Move,
        MoveDown = Move,
        ExtraFee = UpdateFees,
        ExtraChanged = UpdateFees,
        Free = UpdateFees,
        PriceChange = UpdateFees,
        NoteChange = UpdateNotes,
        NoteChanged = UpdateNotes,
        Notes = UpdateNotes,
        Update = AddStates,
        Pay = Finish,
        Scale = UpdateScale,
        ScaleChanged = UpdateScale
    }

    /// <summary>
    /// Per-item state bits from 1 to 1024; Moved (8) and Moving (1024) are separate bits, so one
    /// does not imply the other.
    /// </summary>
    [Flags]
    public enum OrderedItemStates
    {
        Unknown = 0,
        Ordered = 1,
        Processing = 2,
        Served = 4,
        Moved = 8,
        Canceled = 16,
        FeeApplied = 32,
        Finished = 64,
        Lost = 128,
        Online = 256,

        Pulled = 512,
        Moving = 1024,

        None = Unknown,
        Cancelled = Canceled,
        // An item pulled out of its order into the disposal table's order.
        MovedOut = Pulled,
        Paid = Finished,
        Payed = Finished,
        Processed = Processing,
        Cooked = Processing,
        Serving = Served,
        Queued = Ordered,
        /// <summary>
        /// Free shares FeeApplied's bit 32, so a free item reads the same as one with a changed
        /// fee. HiddenStatesMask, below, holds just the Lost bit (128); test it as (state &amp;
        /// HiddenStatesMask) != 0.
        /// </summary>
        Free = FeeApplied,
        // Items in these states are no longer shown
        HiddenStatesMask = Lost
    }

    public enum PaymentActions
    {
        Create,
        Edit,
        Confirm,
        Cancel,
        Lock,
        Unlock
    }

    public enum PaymentState
    {
        Unknown,
        Editable,
        Confirmed,
        Canceled,
        Locked
    }

    [Flags]
    public enum PaymentTypes
    {
        Unknown = 0,
        Income = 1,
        Expense = 2,
        CapitalPartner = 4,
        VOCPartner = 8,
        ShopPartner = 16,
        DebtRelated = 32,
        Investment = 64,
        AutoGenerated = 128
    }

    /// <summary>
    /// Bits 1 through 16384 choose which parts appear on a printed bill; bit 1024 has no member.
    /// </summary>
    [Flags]
    public enum PrintOptions
    {
        Unknown = 0,
        ShopInformation = 1,
        StaffInformation = 2,
        OrderStartTime = 4,
        OrderEndTime = 8,
        ItemName = 16,
        ItemQuantity = 32,
        ItemFee = 64,
        ItemNote = 128,
        ItemPrice = 256,
        ItemSubtotal = 512,
        OrderFee = 2048,
        BillHeader = 4096,
        BillFooter = 8192,
        BarCode = 16384,

        /// <summary>
        /// 31743 is the sum of every bill-content bit from ShopInformation to BarCode (1023 + 2048
        /// + 4096 + 8192 + 16384), so All leaves out the PRINT_* and ONE_LINE_BREAK bits.
        /// </summary>
        All = 31743, //0111 1011 1111 1111,

        /// <summary>
        /// These higher bits sit outside All, so options built from All must add them separately,
        /// e.g. All | PRINT_BILLS = 64511.
        /// </summary>
        PRINT_BILLS = 32768,
        PRINT_ORDERS = 65536,
        PRINT_FOODS = 131072,
        PRINT_DRINKS = 262144,
        PRINT_FOODS_ALONE = 524288,
        ONE_LINE_BREAK = 1048576,

        PrintShopName = ShopInformation,
        PrintStaffName = StaffInformation,
        PrintOrderStart = OrderStartTime,
        PrintOrderEnd = OrderEndTime,
        PrintItemID = ItemName,
        PrintItemQuantity = ItemQuantity,
        PrintItemFee = ItemFee,
        PrintItemNote = ItemNote,
        PrintItemPrice = ItemPrice,
        PrintItemSubtotal = ItemSubtotal,
        PrintBillFeeDetails = OrderFee,
        PrintBillHeader = BillHeader,
        PrintBillFooter = BillFooter
    }

    /// <summary>
    /// Role bits occupy 1 to 64 and ability bits 256 and up; a staff member's permissions are one
    /// OR of both kinds.
    /// </summary>
    [Flags]
    public enum StaffPermissions
    {
        Unknown = 0,
        OrderTaker = 1,
        Runner = 2,
        Bartender = 4,
        Cashier = 8,
        Manager = 16,
        Security = 32,
        Online = 64,

        Tables = 256,
        ViewTable = 512,
        ViewOrder = 1024,
        ViewInfo = 2048,
        Option = 4096,
        OrderEdit = 8192,
        OrderDelete = 16384,
        CanAccessBackupOrders = 131072,
        Discount = 524288,
        LessOrderPrint = 1048576,

        /// <summary>
        /// None is zero, so HasFlag(None) is always true; each alias below shares a base bit, so
        /// granting one grants all its synonyms, e.g. the Manager bit (16) also reads as
        /// ForceCancel and Female.
        /// </summary>
        None = Unknown,
        CanOrder = OrderTaker,
        // The app lets an order taker move, merge and split orders, which the host asks as these.
        POS_TableMove = OrderTaker,
        General = OrderTaker,
        TakeOrder = OrderTaker,
        AddOrderedItem = OrderTaker,
        Bar = Bartender,
        // The bar marks items as processing and served.
        RegisterIn = Bartender,
        Cash = Cashier,
        CloseBook = Cashier,
        Operator = Manager,
        Manage = Manager,
        ManageTableMap = Manager,
        OrderManage = Manager,
        OrderManagement = Manager,
        PaymentsManagement = Cashier,
        ForceCancel = Manager,
        // The app lets staff who edit or delete orders cancel them.
        Cancel = OrderEdit | OrderDelete,
        // The app lets staff who edit orders cancel items and change their fees and notes.
        CanModifyItemLocally = OrderEdit,
        /// <summary>
        /// Cancel, above, is OrderEdit | OrderDelete = 24576, so HasFlag(Cancel) requires both bits
        /// while (p &amp; Cancel) != 0 accepts either; CanDeleteOrder is the Manager bit (16), not
        /// OrderDelete.
        /// </summary>
        CanDeleteOrder = Manager,
        OnlineOrders = Online,
        ManageOnlineOrders = Online,
        CanModifyItemOnline = Online,
        AcceptNewOrder = Online,
        CanOrderDelivery = Online,
        CanDelivery = Online,
        AssignDelivery = Online,
        // The trash table's rows are gated like the rest of the trash table (ManageTableMap).
        Female = Manager
    }

    /// <summary>
    /// Table state bits combine, e.g. Serving | Locked = 6.
    /// </summary>
    [Flags]
    public enum TableStates
    {
        Unknown = 0,
        Free = 1,
        Serving = 2,
        Locked = 4,
        Deleted = 8,

        // Marks the disposal table, the one with ID 0
        Disposable = 16,

        None = Unknown
    }

    /// <summary>
    /// Declaration order fixes values 0 to 5; TimePeriod's switches handle all six and throw on any
    /// other value.
    /// </summary>
    public enum TimeUnits
    {
        Hour,
        Day,
        Week,
        Month,
        Quarter,
        Year
    }

    public enum UnitStates
    {
        Unknown,
        Active,
        Inactive
    }

    public enum VOCState
    {
        Unknown,
        Active,
        Inactive
    }

    /// <summary>
    /// Both is Customer | Vendor = 3, so (type &amp; Customer) != 0 is also true for a Both record.
    /// </summary>
    [Flags]
    public enum VOCTypes
    {
        Unknown = 0,
        Customer = 1,
        Vendor = 2,
        Both = 3
    }

    /// <summary>
    /// ProtoContract lets protobuf-net handle the enum; Windows is an alias of WindowsPC (1).
    /// </summary>
    [ProtoBuf.ProtoContract]
    public enum OS
    {
        Unknown=0,

        WindowsPC = 1,

        Android =2,

        Windows = WindowsPC
    }

    /// <summary>
    /// Bit 1 is unused and Sunday takes the top bit, so 1 &lt;&lt; (int)DayOfWeek gives the right
    /// bit for Monday to Saturday but 1 for Sunday, not 128.
    /// </summary>
    [Flags]
    public enum WeekDays
    {
        None = 0,      // 0000|0000
        Monday = 2,    // 0000|0010
        Tuesday = 4,   // 0000|0100
        Wednesday = 8, // 0000|1000
        Thursday = 16, // 0001|0000
        Friday = 32,   // 0010|0000
        Saturday = 64, // 0100|0000
        Sunday = 128,  // 1000|0000
        /// <summary>
        /// All is the OR of the seven day bits, 2 + 4 + ... + 128 = 254.
        /// </summary>
        All = 254,     // 1111|1110
    }
}
