using POS.Automations;
using POS.Business;
using POS.Data;
using POS.Data.Synchronization;
using POS.Net;
using POS.Runtime;
using POS.Services;
using RMS.Data;
using Shark.Components;
using System.Runtime.CompilerServices;

// The tests reach the host's helpers
[assembly: InternalsVisibleTo("Tests")]

// Everything below is registered when Framework.Start reads the attributes of this assembly.

// The host's services, which clients call
[assembly: SharkService("POS.Order.Create_5_0_1000", typeof(POSOrderCreateHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Accept_5_0_1000", typeof(POSOrderAcceptHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Delivery_5_0_1000", typeof(POSOrderDeliveryHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Cancel_5_0_1000", typeof(POSOrderCancelHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Checkout_5_0_1000", typeof(POSOrderCheckoutHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Fee.Update_5_0_1000", typeof(POSOrderFeeUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Note.Update_5_0_1000", typeof(POSOrderNoteUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Move_5_0_1000", typeof(POSOrderMoveHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Merge_5_0_1000", typeof(POSOrderMergeHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Split_5_0_1000", typeof(POSOrderSplitHandler_5_0_1000))]
[assembly: SharkService("POS.Order.State.Get_5_0_1000", typeof(POSOrderStateGetHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Finished.Days_5_0_1000", typeof(POSOrderFinishedDaysHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Finished.Count_5_0_1000", typeof(POSOrderFinishedCountHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Finished.Get_5_0_1000", typeof(POSOrderFinishedGetHandler_5_0_1000))]
[assembly: SharkService("POS.Order.Finished.Print_5_0_1000", typeof(POSOrderFinishedPrintHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Add_5_0_1000", typeof(POSItemAddHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Cancel_5_0_1000", typeof(POSItemCancelHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Fee.Update_5_0_1000", typeof(POSItemFeeUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Note.Update_5_0_1000", typeof(POSItemNoteUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Scale.Get_5_0_1000", typeof(POSItemScaleGetHandler_5_0_1000))]
[assembly: SharkService("POS.Item.Scale.Update_5_0_1000", typeof(POSItemScaleUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Item.State.Add_5_0_1000", typeof(POSItemStateAddHandler_5_0_1000))]
[assembly: SharkService("POS.Item.State.Get_5_0_1000", typeof(POSItemStateGetHandler_5_0_1000))]
[assembly: SharkService("POS.Staff.Register_5_0_1000", typeof(POSStaffRegisterHandler_5_0_1000))]
[assembly: SharkService("POS.Staff.GrossAmount_5_0_1000", typeof(POSStaffGrossAmountHandler_5_0_1000))]
[assembly: SharkService("POS.Staff.View.Update_5_0_1000", typeof(POSStaffViewUpdateHandler_5_0_1000))]
[assembly: SharkService("POS.Staff.Image.Get_5_0_1000", typeof(POSStaffImageGetHandler_5_0_1000))]
[assembly: SharkService("POS.Menu.Image.Get_5_0_1000", typeof(POSMenuImageGetHandler_5_0_1000))]
[assembly: SharkService("POS.Table.Lock_5_0_1000", typeof(POSTableLockHandler_5_0_1000))]
[assembly: SharkService("POS.Table.Unlock_5_0_1000", typeof(POSTableUnlockHandler_5_0_1000))]
[assembly: SharkService("POS.Data.Get_5_1_1015", typeof(POSDataGetHandler_5_1_1015))]
[assembly: SharkService("POS.Host.Language.Get_5_0_1000", typeof(POSHostLanguageGetHandler_5_0_1000))]
[assembly: SharkService("POS.Host.BillHeader_5_0_1000", typeof(POSHostBillHeaderHandler_5_0_1000))]
[assembly: SharkService("POS.Host.Time_5_0_1000", typeof(POSHostTimeHandler_5_0_1000))]
[assembly: SharkService("POS.Host.Leave_5_0_1000", typeof(POSHostLeaveHandler_5_0_1000))]
[assembly: SharkService("Host.LateSynchronize", typeof(HostLateSynchronizeHandler))]

// The client's services, which the host calls
[assembly: SharkService("POS.Client.Join_5_0_1000", typeof(POSClientJoinHandler_5_0_1000))]
[assembly: SharkService("POS.Client.Leave_5_0_1000", typeof(POSClientLeaveHandler_5_0_1000))]
[assembly: SharkService("POS.Data.Validate_5_1_1015", typeof(POSDataValidateHandler_5_1_1015))]
[assembly: SharkService("POS.Staff.Logout_5_0_1000", typeof(POSStaffLogoutHandler_5_0_1000))]
[assembly: SharkService("POS.Table.HasLock_5_0_1000", typeof(POSTableHasLockHandler_5_0_1000))]

// In-process services
[assembly: SharkService("POS.Menu.Image.Load_5_0_1000", typeof(POSMenuImageLoadHandler_5_0_1000))]
[assembly: SharkService("POS.Staff.Image.Load_5_0_1000", typeof(POSStaffImageLoadHandler_5_0_1000))]

// The synchronized data types
[assembly: SynchronizationContract(DataTypes.Staffs, typeof(StaffData), typeof(Staff.Operator))]
[assembly: SynchronizationContract(DataTypes.MenuItems, typeof(MenuItemData), typeof(SynchronizedEntityOperator<MenuItemData>))]
[assembly: SynchronizationContract(DataTypes.MenuGroups, typeof(MenuGroupData), typeof(MenuGroup.Operator))]
[assembly: SynchronizationContract(DataTypes.Tables, typeof(TableData), typeof(Table.Operator))]
[assembly: SynchronizationContract(DataTypes.TableGroups, typeof(TableGroupData), typeof(TableGroup.Operator))]
[assembly: SynchronizationContract(DataTypes.Orders, typeof(OrderData), typeof(Order.Operator))]
[assembly: SynchronizationContract(DataTypes.OrderedItems, typeof(OrderedItemData), typeof(OrderedItem.Operator))]
[assembly: SynchronizationContract(DataTypes.Fees, typeof(FeeData), typeof(SynchronizedEntityOperator<FeeData>))]
[assembly: SynchronizationContract(DataTypes.Currencies, typeof(CurrencyData), typeof(SynchronizedEntityOperator<CurrencyData>))]
[assembly: SynchronizationContract(DataTypes.Configuration, typeof(ConfigurationData), typeof(Configuration.Operator))]
[assembly: SynchronizationContract(DataTypes.Notes, typeof(NoteData), typeof(SynchronizedEntityOperator<NoteData>))]
[assembly: SynchronizationContract(DataTypes.Printers, typeof(PrinterData), typeof(SynchronizedEntityOperator<PrinterData>))]
[assembly: SynchronizationContract(DataTypes.PrintingGroups, typeof(PrintingGroupData), typeof(SynchronizedEntityOperator<PrintingGroupData>))]

// The codes of the instructions sent to the central server; the same on every terminal and there
[assembly: SyncInstructionContract(1, typeof(CreateOrderInstruction))]
[assembly: SyncInstructionContract(2, typeof(UpdateOrdersInstruction))]
[assembly: SyncInstructionContract(3, typeof(AddOrderLogsInstruction))]
[assembly: SyncInstructionContract(4, typeof(CreateOrderedItemsInstruction))]
[assembly: SyncInstructionContract(5, typeof(UpdateOrderedItemsInstruction))]
[assembly: SyncInstructionContract(6, typeof(AddOrderedItemLogsInstruction))]
[assembly: SyncInstructionContract(7, typeof(UpdateNotesInstruction))]
[assembly: SyncInstructionContract(8, typeof(CreatePrintersInstruction))]
[assembly: SyncInstructionContract(9, typeof(DeletePrintersInstruction))]
[assembly: SyncInstructionContract(10, typeof(StaffLoginInstruction))]
[assembly: SyncInstructionContract(11, typeof(StaffLogoutInstruction))]

// The terminal's automations
[assembly: SharkAutomation(typeof(OnlineOrder))]
[assembly: SharkAutomation(typeof(PrintingAutomation))]
[assembly: SharkAutomation(typeof(TableLockValidator))]
[assembly: SharkAutomation(typeof(DisposalOrderUpdator))]
