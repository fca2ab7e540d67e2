/*
 * Prints kitchen and bar tickets on background tasks: request tickets for new or cancelled items,
 * and move tickets for items sent between tables. The public methods check printing support and
 * pass an Object array that the Do methods unpack by position. Each Do method merges items sharing
 * menu item, cooked bit and note, sorts the merged rows by the menu item's printing group, and
 * prints one page per group. Groups already on a bartender view are skipped. The rest try matching
 * printers, then default printers, then the unnamed printer at the configured width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using POS.Business;
using POS.Net;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Printing;
using Shark;
using Shark.Net;
using Shark.Runtime;
using Shark.Runtime.Serialization;

namespace POS.Common
{
	static partial class HostHelper
	{
		/// <summary>
		/// cancel chooses the cancel header and strike-out fonts. Otherwise a process header with
		/// the next request number is printed.
		/// </summary>
		public static void PrintRequest(OrderData order, OrderedItemData[] items, Boolean cancel)
		{
			if (!RMS.Runtime.SystemInfo.PrintingSupport) return;
			// The array order, order, items then cancel, must match the casts in DoPrintRequest.
			Shark.Runtime.Parallel.Start(DoPrintRequest, new Object[] { order, items, cancel }, false);
		}

		private static void DoPrintRequest(Object parameters)
		{
			// Nothing is printed at all while a bartender view is active for any group and any
			// area.
			if (POS.Net.Host.HasWorkingBartenderViewing(null, null)) return;

			// The casts must match the array built in PrintRequest.
			var pps = (Object[])parameters;
			var order = (OrderData)pps[0];
			var items = (OrderedItemData[])pps[1];
			var cancel = (Boolean)pps[2];
			// Get(...) returns null when the table is missing, and the working area is then null.
			// This happens outside the try block.
			var workingArea = BusinessEntity<Table, TableData>.Get(order.TableID)?.Group;

			try
			{
				var segHeader = new TableFragment();
				// Only process tickets get a request number. Cancel headers do not use up a
				// number.
				segHeader.SetColumns(cancel ? Language.Get("print-label-bar-request-cancel", "") : Language.Get("print-label-bar-request-process", "") + " " + GetNextRequestID());
				segHeader.SetAligns(Alignment.MiddleCenter);
				segHeader.CellSpacing = 5;

				// The table fragment shows only the table name as its header, in a 20 point font,
				// with no rows.
				var segTables = new TableFragment();
				segTables.SetAligns(Alignment.MiddleCenter);
				segTables.CellSpacing = 5;
				segTables.HeaderFont = new Font("Arial", 20f);

				var segExtra = new TableFragment();

				// Missing cache entries fall back to "#" plus the stored ID.
				var table = Cache<UInt64, TableData>.Retrive(order.TableID);
				var lastStaff = Cache<UInt64, StaffData>.Retrive(order.LastStaffID);

				segTables.SetColumns(table == null ? "#" + order.TableID : table.Name);

				segExtra.SetColumns("", "");
				segExtra.AddRow(Language.Get("print-label-requested-by", ""), lastStaff == null ? "#" + order.LastStaffID : lastStaff.Name);
				segExtra.AddRow(Language.Get("print-label-requested-at", ""), order.LastUpdate.AddHours(Configuration.TimeZoneOffset).ToString(Language.Get("print-format-order-time", "hh:mm dd/MM/yy")));
				segExtra.SetEllipsis(false, false);
				segExtra.SetWraps(false, true);

				// segItems holds one item fragment per printing group ID. sameItems maps each
				// merge key to the items sharing it.
				var segItems = new Dictionary<UInt64, TableFragment>();
				var sameItems = new Dictionary<String, List<OrderedItemData>>();

				for (var i = 0; i < items.Length; i++)
				{
					// Items are merged only when menu item, cooked bit and note all match.
					var key = items[i].MenuItemID + "-" + (items[i].State & OrderedItemStates.Cooked) + "-" + items[i].NoteText;

					// Items with equal keys collapse into one printed row with their quantities
					// added.
					if (!sameItems.ContainsKey(key)) sameItems[key] = new List<OrderedItemData>();
					sameItems[key].Add(items[i]);
				}

				foreach (var p in sameItems)
				{
					var itemData = Cache<UInt64, MenuItemData>.Retrive(p.Value[0].MenuItemID);
					// A menu item missing from the cache, or one with no printing group, lands in
					// group 0.
					var printingGroupID = itemData == null ? 0 : itemData.PrintingGroupID;

					if (!segItems.ContainsKey(printingGroupID))
					{
						segItems[printingGroupID] = new TableFragment();
						segItems[printingGroupID].SetColumns(Language.Get("print-label-item-name", "") + "/" + Language.Get("print-label-item-note", ""), Language.Get("print-label-item-quantity", ""));
						segItems[printingGroupID].SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
						segItems[printingGroupID].SetEllipsis(false, false);
						segItems[printingGroupID].SetWraps(true, false);
						segItems[printingGroupID].CellSpacing = 5;
						segItems[printingGroupID].DrawHeaderBorder = true;
						if (cancel)
						{
							// Cancel tickets strike out both the name column and the quantity
							// column.
							segItems[printingGroupID].SetFonts(new Font("Arial", 12, FontStyle.Strikeout), new Font("Arial", 12, FontStyle.Strikeout));
						}
						else
						{
							segItems[printingGroupID].SetFonts(new Font("Arial", 12), new Font("Arial", 12));
						}
					}

					var quantity = 0m;
					foreach (var i in p.Value)
					{
						// For example, three merged items with Scale 1, 1 and 0.5 print a quantity
						// of 2.5.
						quantity += i.Scale;
					}

					// The row takes the name and note of the first item in the merged list. All
					// items in the list share the menu item and the note.
					segItems[printingGroupID].AddRow(p.Value[0].Name + (String.IsNullOrEmpty(p.Value[0].NoteText) ? "" : "/n" + p.Value[0].NoteText), quantity.ToString());
				}

				// Without a working area every printer is considered. Otherwise only printers
				// linked to that area are used.
				var printers = workingArea == null ? Cache<UInt64, PrinterData>.Data : Cache<UInt64, PrinterData>.Data.Where(i => i.AreaIDs != null && i.AreaIDs.Contains(workingArea.ID)).ToArray();
				// Each group gets its own page. The header, table and extra fragments are shared
				// by all pages.
				foreach (var p in segItems)
				{
					// A group is skipped when a bartender view already shows it for this area.
					if (POS.Net.Host.HasWorkingBartenderViewing(POS.Business.BusinessEntity<POS.Business.PrintingGroup, PrintingGroupData>.Get(p.Key), workingArea))
					{
						continue;
					}

					var count = 0;
					var page = new PrintPage(0, segHeader, segTables, segExtra, p.Value);

					// Defaults are collected from the already area-filtered list. With a working
					// area, only that area's default printers serve as fallbacks.
					var defaults = new List<PrinterData>();
					for (var i = 0; i < printers.Length; i++)
					{
						if (printers[i].IsDefault) defaults.Add(printers[i]);
						// Group 0 means an unknown menu item or no printing group, and it goes to
						// default printers only.
						if (p.Key == 0 && !printers[i].IsDefault) continue;
						// A printer with no GroupIDs matches no non-zero group.
						if (p.Key != 0 && Array.IndexOf(printers[i].GroupIDs == null ? new UInt64[0] : printers[i].GroupIDs, p.Key) < 0) continue;

						page.Width = printers[i].PaperWidth;
						if (page.Print(printers[i].Name)) count++;
					}
					// Fallback order: group printers, then every default printer, then the unnamed
					// printer.
					if (count < 1)
					{
						// Default printers are tried only when no group printer succeeded. The
						// same defaults may be tried again after failing above.
						for (var i = 0; i < defaults.Count; i++)
						{
							page.Width = defaults[i].PaperWidth;
							if (page.Print(defaults[i].Name)) count++;
						}
					}

					if (count < 1)
					{
						page.Width = Configuration.DefaultPaperWidth;
						// The result of the unnamed printer attempt is not checked.
						page.Print(null);
					}
				}
			}
			catch (TypeInitializationException) { }
		}

		/// <summary>
		/// timeUTC is shifted by TimeZoneOffset when printed. staff, from and to must not be null.
		/// </summary>
		public static void PrintMoveRequest(StaffData staff, DateTime timeUTC, TableData from, TableData to, OrderedItemData[] items)
		{
			if (!RMS.Runtime.SystemInfo.PrintingSupport) return;
			// The array order, staff, time, from, to then items, must match the casts in
			// DoPrintMoveRequest.
			Shark.Runtime.Parallel.Start(DoPrintMoveRequest, new Object[] { staff, timeUTC, from, to, items }, false);
		}

		private static void DoPrintMoveRequest(Object parameters)
		{
			// As with request tickets, an active bartender view for any group and any area
			// suppresses the whole move ticket.
			if (POS.Net.Host.HasWorkingBartenderViewing(null, null)) return;

			var pps = (Object[])parameters;
			var staff = (StaffData)pps[0];
			var time = (DateTime)pps[1];
			var from = (TableData)pps[2];
			var to = (TableData)pps[3];
			var items = (OrderedItemData[])pps[4];
			// from and to must not be null. They are read here, outside the try block.
			var fromArea = BusinessEntity<TableGroup, TableGroupData>.Get(from.GroupID);
			// A missing group gives a null area. Area checks below then compare against ID 0.
			var toArea = BusinessEntity<TableGroup, TableGroupData>.Get(to.GroupID);

			try
			{
				var segHeader = new TableFragment();
				// The header names both tables, so the page has no separate table fragment.
				segHeader.SetColumns(from.Name + " > " + to.Name);
				segHeader.SetAligns(Alignment.MiddleCenter);
				segHeader.CellSpacing = 5;
				segHeader.HeaderFont = new Font("Arial", 20f);

				var segExtra = new TableFragment();
				segExtra.SetColumns("", "");
				segExtra.AddRow(Language.Get("print-label-requested-by", ""), staff.Name);
				// The time comes from the caller, not from an order.
				segExtra.AddRow(Language.Get("print-label-requested-at", ""), time.AddHours(Configuration.TimeZoneOffset).ToString(Language.Get("print-format-order-time", "hh:mm dd/MM/yy")));
				segExtra.SetEllipsis(false, false);
				segExtra.SetWraps(false, true);

				var segItems = new Dictionary<UInt64, TableFragment>();
				var sameItems = new Dictionary<String, List<OrderedItemData>>();

				// Items are merged with the same key as request tickets: menu item, cooked bit and
				// note.
				for (var i = 0; i < items.Length; i++)
				{
					var key = items[i].MenuItemID + "-" + (items[i].State & OrderedItemStates.Cooked) + "-" + items[i].NoteText;

					if (!sameItems.ContainsKey(key)) sameItems[key] = new List<OrderedItemData>();
					sameItems[key].Add(items[i]);
				}

				foreach (var p in sameItems)
				{
					var itemData = Cache<UInt64, MenuItemData>.Retrive(p.Value[0].MenuItemID);
					var printingGroupID = itemData == null ? 0 : itemData.PrintingGroupID;

					if (!segItems.ContainsKey(printingGroupID))
					{
						segItems[printingGroupID] = new TableFragment();
						segItems[printingGroupID].SetColumns(Language.Get("print-label-item-name", "") + "/" + Language.Get("print-label-item-note", ""), Language.Get("print-label-item-quantity", ""));
						segItems[printingGroupID].SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
						segItems[printingGroupID].SetEllipsis(false, false);
						segItems[printingGroupID].SetWraps(true, false);
						segItems[printingGroupID].CellSpacing = 5;
						segItems[printingGroupID].DrawHeaderBorder = true;
						segItems[printingGroupID].SetFonts(new Font("Arial", 12), new Font("Arial", 12));
					}

					var quantity = 0m;
					foreach (var i in p.Value)
					{
						quantity += i.Scale;
					}

					segItems[printingGroupID].AddRow(p.Value[0].Name + (String.IsNullOrEmpty(p.Value[0].NoteText) ? "" : "/n" + p.Value[0].NoteText), quantity.ToString());
				}

				// Every printer is considered here, and area filtering happens per group inside
				// the loop.
				var printers = Cache<UInt64, PrinterData>.Data;
				foreach (var p in segItems)
				{
					// The ticket is skipped only when both the source area and the target area
					// have a bartender viewing this group.
					var printForFrom = !POS.Net.Host.HasWorkingBartenderViewing(POS.Business.BusinessEntity<POS.Business.PrintingGroup, PrintingGroupData>.Get(p.Key), fromArea);
					var printForTo = !POS.Net.Host.HasWorkingBartenderViewing(POS.Business.BusinessEntity<POS.Business.PrintingGroup, PrintingGroupData>.Get(p.Key), toArea);
					if (!printForFrom && !printForTo)
					{
						continue;
					}

					var count = 0;
					// The page layout is header, extra and the group's item fragment.
					var page = new PrintPage(0, segHeader, segExtra, p.Value);

					// Defaults are collected from every printer before the area and group checks,
					// so fallbacks ignore areas.
					var defaults = new List<PrinterData>();
					for (var i = 0; i < printers.Length; i++)
					{
						if (printers[i].IsDefault) defaults.Add(printers[i]);
						// When only one side needs paper, printers are limited to that side's
						// area.
						if (!printForFrom && Array.IndexOf(printers[i].AreaIDs == null ? new UInt64[0] : printers[i].AreaIDs, toArea?.ID ?? 0) < 0) continue;
						if (!printForTo && Array.IndexOf(printers[i].AreaIDs == null ? new UInt64[0] : printers[i].AreaIDs, fromArea?.ID ?? 0) < 0) continue;
						// Unlike request tickets, group 0 needs a printer listing group 0.
						// Otherwise the default fallback is used.
						if (Array.IndexOf(printers[i].GroupIDs == null ? new UInt64[0] : printers[i].GroupIDs, p.Key) < 0) continue;

						// Only printers that pass the area and group checks reach this point.
						page.Width = printers[i].PaperWidth;
						if (page.Print(printers[i].Name)) count++;
					}
					// The fallback order matches request tickets: default printers first, then the
					// unnamed printer at the configured width.
					if (count < 1)
					{
						for (var i = 0; i < defaults.Count; i++)
						{
							page.Width = defaults[i].PaperWidth;
							if (page.Print(defaults[i].Name)) count++;
						}
					}
					if (count < 1)
					{
						page.Width = Configuration.DefaultPaperWidth;
						page.Print(null);
					}
				}
			}
			catch (TypeInitializationException) { }
		}
	}
}
