/*
 * Builds customer bills from order data and prints them on background tasks. PrintOrder and
 * PrintOnlineOrder check printing support and pass their arguments as an Object array, which
 * DoPrintOrder and DoPrintOnlineOrder unpack by position. DoPrintOrder reads a saved order file,
 * resolved through GetOrderFilePath, in the layout SaveOrder writes. DoPrintOnlineOrder prints the
 * order it is given without touching disk. Both build a page of fragments (header image, header,
 * extra info, one row per menu item, fees, total, footer) whose item columns follow the
 * PrintOptions flags. They then try the chosen printers and fall back to the unnamed printer at
 * the configured paper width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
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
		/// file is a saved order name in the yyMMdd-... form. reprint switches the header label and
		/// leaves out the table row.
		/// </summary>
		public static void PrintOrder(String file, Boolean reprint)
		{
			// Printing runs on a background task. This returns at once and never reports whether
			// printing worked.
			if (!RMS.Runtime.SystemInfo.PrintingSupport) return;
			// The array order, file then reprint, must match the casts at the top of DoPrintOrder.
			Shark.Runtime.Parallel.Start(DoPrintOrder, new Object[] { file, reprint }, false);
		}

		/// <summary>
		/// The order and items are printed as given. Nothing is read from disk, so the order need
		/// not be saved.
		/// </summary>
		public static void PrintOnlineOrder(OrderData order, OrderedItemData[] items)
		{
			if (!RMS.Runtime.SystemInfo.PrintingSupport) return;
			Shark.Runtime.Parallel.Start(DoPrintOnlineOrder, new Object[] { order, items }, false);
		}

		private static void DoPrintOnlineOrder(Object parameters)
		{
			// The casts must match the array built in PrintOnlineOrder: order at index 0, items at
			// index 1.
			var pps = (Object[])parameters;
			var order = (OrderData)pps[0];
			var items = (OrderedItemData[])pps[1];

			try
			{
				// A missing order or item array ends the task without printing anything.
				if (order == null || items == null) return;

				var segHeader = new TableFragment();
				// The header fragment's column title is the online-order label. The table row
				// added below it is printed in Arial 10.
				segHeader.SetColumns(Language.Get("print-label-online-order", ""));
				segHeader.SetAligns(Alignment.MiddleCenter);
				segHeader.SetEllipsis(false);
				segHeader.SetWraps(false);

				var segExtra = new TableFragment();

				// A null table means the table is unknown, and the row falls back to "#" plus the
				// raw TableID.
				var table = POS.Business.BusinessEntity<Table, TableData>.Get(order.TableID);
				segHeader.SetFonts(new Font("Arial", 10f));
				segHeader.AddRow(table == null ? "#" + order.TableID : table.Name);

				segExtra.SetColumns("", "");
				segExtra.SetWraps(false, true);
				// NoteText holds five newline-separated fields: name, telephone,
				// address, reservation and distance. Missing fields print empty.
				var arr = ((order.NoteText ?? "") + "\n\n\n\n").Split(new String[] { "\n" }, StringSplitOptions.None);
				// Appending four newlines guarantees at least five entries, so arr[4] exists even
				// when NoteText is null or short. For example, "Ann\n555" splits into Ann, 555 and
				// three empty strings.
				segExtra.AddRow(Language.Get("print-label-name", ""), arr[0]);
				segExtra.AddRow(Language.Get("print-label-telephone", ""), arr[1]);
				segExtra.AddRow(Language.Get("print-label-address", ""), arr[2]);
				segExtra.AddRow(Language.Get("print-label-reservation", ""), arr[3]);
				segExtra.AddRow(Language.Get("print-label-distance", ""), arr[4] + "km");

				// For example, a table named T3 and order ID 42 give "T3-42".
				var name = (table == null ? "#" + order.ID : table.Name) + "-" + order.ID.ToString();
				segExtra.AddRow(Language.Get("print-label-order-id", ""), name);

				var segItems = new TableFragment();
				// cols, aligns, ellipsiss and wrappingss are filled in parallel. Each enabled flag
				// appends one entry to all four, so index i describes the same column in each.
				// cols is reused later for the row values.
				var cols = new List<String>();
				var aligns = new List<Alignment>();
				var ellipsiss = new List<Boolean>();
				var wrappingss = new List<Boolean>();

				// The item-name column truncates with an ellipsis only when there is no note
				// column. With a note column it wraps instead.
				if (HasFlag(PrintOptions.PrintItemID))
				{
					cols.Add(Language.Get("print-label-item-name", ""));
					aligns.Add(Alignment.MiddleLeft);
					ellipsiss.Add(!HasFlag(PrintOptions.PrintItemNote));
					wrappingss.Add(HasFlag(PrintOptions.PrintItemNote));
				}
				if (HasFlag(PrintOptions.PrintItemNote))
				{
					cols.Add(Language.Get("print-label-item-note", ""));
					aligns.Add(Alignment.MiddleLeft);
					ellipsiss.Add(false);
					wrappingss.Add(true);
				}
				if (HasFlag(PrintOptions.PrintItemQuantity))
				{
					cols.Add(Language.Get("print-label-item-quantity", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemFee))
				{
					cols.Add(Language.Get("print-label-item-fee", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemPrice))
				{
					cols.Add(Language.Get("print-label-item-price", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemSubtotal))
				{
					cols.Add(Language.Get("print-label-item-subtotal", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				segItems.SetColumns(cols.ToArray());
				segItems.SetAligns(aligns.ToArray());
				segItems.CellSpacing = 5;
				segItems.DrawHeaderBorder = true;
				segItems.SetEllipsis(ellipsiss.ToArray());
				segItems.SetWraps(wrappingss.ToArray());

				// The six maps are keyed by MenuItemID, giving one printed row per distinct menu
				// item. The name, price and currency all come from the first item seen with that
				// ID.
				var indexes = new Dictionary<UInt64, String>();
				var quantities = new Dictionary<UInt64, decimal>();
				var notes = new Dictionary<UInt64, String>();
				var fees = new Dictionary<UInt64, Price>();
				var prices = new Dictionary<UInt64, Price>();
				var sums = new Dictionary<UInt64, Price>();

				// For example, two items of one menu item priced 5 then 6 give quantity 2 and
				// price 5. The fee then gains 1 from the price difference.
				for (var i = 0; i < items.Length; i++)
				{
					var mid = items[i].MenuItemID;
					if (!indexes.ContainsKey(mid))
					{
						indexes[mid] = items[i].Name;
						quantities[mid] = 0;
						notes[mid] = "";
						fees[mid] = Price.Create(0, items[i].Price.Currency);
						prices[mid] = items[i].Price;
						sums[mid] = Price.Create(0, items[i].Price.Currency);
					}

					// Each online item counts as one, whatever its Scale.
					quantities[mid]++;
					notes[mid] += items[i].NoteText + "\n";
					// Also adds the item's price difference from the first price seen for this
					// menu item, so price changes show up as a fee.
					fees[mid] += (new AppliedFee() + items[i].ExtraFee + items[i].Discount).ToFixed(items[i].Price) + (items[i].Price - prices[mid]);
					// The subtotal adds each item's price plus its fee and discount once per item,
					// with no Scale factor.
					sums[mid] += items[i].Price + (items[i].ExtraFee + items[i].Discount);
				}

				foreach (var p in indexes)
				{
					// Row values are added under the same flags and in the same order as the
					// headers, so each cell lands in its own column.
					cols.Clear();
					if (HasFlag(PrintOptions.PrintItemID)) cols.Add(indexes[p.Key]);
					if (HasFlag(PrintOptions.PrintItemNote)) cols.Add(notes[p.Key]);
					if (HasFlag(PrintOptions.PrintItemQuantity)) cols.Add(quantities[p.Key].ToString());
					// Fee shown as a percentage of quantity times the first price. For example, a
					// fee of 2 on 4 × 5 gives 10%. Zero is shown when the base is not positive.
					if (HasFlag(PrintOptions.PrintItemFee)) cols.Add((String)AppliedFee.Create(quantities[p.Key] * prices[p.Key] > 0 ? (fees[p.Key].ConvertTo((CurrencyData)null).Value * 100 / (quantities[p.Key] * prices[p.Key]).ConvertTo((CurrencyData)null).Value) : 0));
					// The price column shows the first price seen for the menu item, not later
					// ones.
					if (HasFlag(PrintOptions.PrintItemPrice)) cols.Add((String)prices[p.Key]);
					if (HasFlag(PrintOptions.PrintItemSubtotal)) cols.Add((String)sums[p.Key]);
					segItems.AddRow(cols.ToArray());
				}

				var segFees = new TableFragment();
				// When GetOrderFees returns null, segFees stays without columns or rows.
				var curSum = GetOrderFees(order, items);
				if (curSum != null)
				{
					segFees.SetColumns(Language.Get("print-label-order-fees", ""), "");
					segFees.DrawHeaderBorder = true;
					segFees.SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
					segFees.SetWraps(true, false);
					segFees.CellSpacing = 5;

					// sfs collects every fee that does not get its own row. With details off, that
					// is every fee.
					var sfs = new AppliedFee();
					if (curSum != null)
					{
						for (var i = 0; i < curSum.Length; i++)
						{
							// Amounts under 0.01 are folded into the combined total instead of
							// getting their own row.
							if (HasFlag(PrintOptions.PrintBillFeeDetails) && Math.Abs(curSum[i].ToFixed(order.TotalPrice).Value) >= 0.01m)
							{
								segFees.AddRow(curSum[i].Name, (String)curSum[i].ToFixed(order.TotalPrice));
							}
							else sfs += curSum[i];
						}
					}

					// The combined row appears only with details off. With details on, fees under
					// 0.01 stay in sfs and are left off the bill. For example, fees of 0.004 and
					// 0.5 print only the 0.5 row.
					if (!HasFlag(PrintOptions.PrintBillFeeDetails) && Math.Abs(sfs.ToFixed(order.TotalPrice).Value) >= 0.01m)
					{
						// The label carries the combined fee as a percentage of the total price in
						// brackets, with the fixed amount in the right column.
						segFees.AddRow(Language.Get("print-label-order-total-fees", "") + " (" + (String)sfs.ToPercentage(order.TotalPrice) + ")", (String)sfs.ToFixed(order.TotalPrice));
					}
				}

				var segTotal = new TableFragment();
				// The checkout price sits in the header row of segTotal. This fragment gets no
				// body rows.
				segTotal.SetColumns(Language.Get("print-label-order-total", ""), (String)order.CheckoutPrice);
				segTotal.SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
				segTotal.DrawHeaderBorder = true;
				segTotal.CellSpacing = 5;

				var segFooter = new TableFragment();
				segFooter.SetColumns("");
				segFooter.SetAligns(Alignment.MiddleCenter);
				// The footer row needs both the flag and a configured footer text. Otherwise the
				// empty fragment is still passed to the page.
				if (HasFlag(PrintOptions.PrintBillFooter) && Configuration.BillFooter != null)
				{
					segFooter.AddRow(Configuration.BillFooter);
				}

				// When the flag is off, the image fragment gets a null path instead of being left
				// out, which keeps the page's fragment list the same.
				var segHeaderImage = HasFlag(PrintOptions.PrintBillHeader) ? new ImageFragment(Path.Combine(Path.Combine(Framework.DataDirectory, "templates"), "bill-header.jpg")) : new ImageFragment(null);

				var printers = Cache<UInt64, PrinterData>.Data;
				// The fragments are laid out in this argument order, top to bottom.
				var page = new PrintPage(0, segHeaderImage, segHeader, segExtra, segItems, segFees, segTotal, segFooter);
				// Prints only on the first default printer that succeeds. Other printers are
				// skipped.
				for (var i = 0; i < printers.Length; i++)
				{
					// One page object serves every printer, so the width is set again before each
					// attempt.
					page.Width = printers[i].PaperWidth;
					if (printers[i].IsDefault && page.Print(printers[i].Name)) return;
				}

				// With no default printer, or when none succeeded, prints with a null printer name
				// at the configured width.
				page.Width = Configuration.DefaultPaperWidth;
				// The result of this last attempt is not checked. The task simply ends.
				page.Print(null);
			}
			catch (TypeInitializationException) { }
		}

		private static void DoPrintOrder(Object parameters)
		{
			var pps = (Object[])parameters;
			// The casts must match the array built in PrintOrder: file at index 0, reprint at
			// index 1.
			var file = (String)pps[0];
			var reprint = (Boolean)pps[1];

			try
			{
				// GetOrderFilePath returns null for names that lack a dash at index 6 or that
				// resolve outside orders/<day>, and nothing is printed then.
				var path = GetOrderFilePath(file);
				if (path == null) return;
				if (!File.Exists(path)) return;

				OrderData order = null;
				OrderedItemData[] items = null;
				UInt64 workingArea = 0;
				try
				{
					// The file must hold a length-prefixed order followed by a length-prefixed
					// item array, in the order SaveOrder writes them.
					var stream = new MemoryStream(File.ReadAllBytes(path));
					order = Serializer.Default.DeserializeWithLengthPrefix<OrderData>(stream);
					// A null order returns before the table lookup, so workingArea is never set.
					if (order == null) return;
					// The table's group decides which area printers get the bill. Zero is used
					// when the table is unknown.
					workingArea = POS.Business.BusinessEntity<Table, TableData>.Get(order.TableID)?.GroupID ?? 0;
					items = Serializer.Default.DeserializeWithLengthPrefix<OrderedItemData[]>(stream);
					stream.Close();
				}
				catch (IOException)
				{
					// Read or format errors end the task silently with no bill.
					return;
				}
				catch (SerializationException)
				{
					return;
				}

				if (order == null || items == null) return;

				var segHeader = new TableFragment();
				// reprint chooses the reprint label. The checkout label is used otherwise.
				segHeader.SetColumns(reprint ? Language.Get("print-label-bill-reprint", "") : Language.Get("print-label-bill-checkout", ""));
				segHeader.SetAligns(Alignment.MiddleCenter);
				segHeader.SetEllipsis(false);
				segHeader.SetWraps(false);

				var segExtra = new TableFragment();

				var table = POS.Business.BusinessEntity<Table, TableData>.Get(order.TableID);
				var firstStaff = POS.Business.BusinessEntity<Staff, StaffData>.Get(order.FirstStaffID);
				var lastStaff = POS.Business.BusinessEntity<Staff, StaffData>.Get(order.LastStaffID);

				// Only checkout bills get the table row in the header. Reprints show just the
				// label.
				if (!reprint)
				{
					segHeader.SetFonts(new Font("Arial", 10f));
					segHeader.AddRow(table == null ? "#" + order.TableID : table.Name);
				}

				segExtra.SetColumns("", "");
				segExtra.SetWraps(false, true);
				// The shop name and address rows appear together, controlled by one flag.
				if (HasFlag(PrintOptions.PrintShopName))
				{
					segExtra.AddRow(Language.Get("print-label-shop-name", ""), Configuration.ShopName);
					segExtra.AddRow(Language.Get("print-label-shop-address", ""), Configuration.ShopAddress);
				}

				// The order ID printed is the saved file name, not order.ID.
				var name = Path.GetFileNameWithoutExtension(path);
				segExtra.AddRow(Language.Get("print-label-order-id", ""), name);

				// Stored times are shifted by TimeZoneOffset hours before formatting. The format
				// comes from the language resource, with the given pattern as fallback.
				if (HasFlag(PrintOptions.PrintOrderStart)) segExtra.AddRow(Language.Get("print-label-order-start-time", ""), order.CreationTime.AddHours(Configuration.TimeZoneOffset).ToString(Language.Get("print-format-order-time", "hh:mm dd/MM/YY")));
				if (HasFlag(PrintOptions.PrintOrderEnd)) segExtra.AddRow(Language.Get("print-label-order-end-time", ""), order.LastUpdate.AddHours(Configuration.TimeZoneOffset).ToString(Language.Get("print-format-order-time", "hh:mm dd/MM/YY")));
				if (HasFlag(PrintOptions.PrintStaffName))
				{
					// A staff member missing from the cache prints as "#" plus the stored ID.
					segExtra.AddRow(Language.Get("print-label-first-staff", ""), firstStaff == null ? "#" + order.FirstStaffID : firstStaff.Name);
					segExtra.AddRow(Language.Get("print-label-last-staff", ""), lastStaff == null ? "#" + order.LastStaffID : lastStaff.Name);
				}
				// Blank or whitespace-only notes add no row.
				if (order.NoteText != null && order.NoteText.Trim().Length > 0)
				{
					segExtra.AddRow(Language.Get("print-label-notes", ""), order.NoteText);
				}

				var segItems = new TableFragment();
				var cols = new List<String>();
				var aligns = new List<Alignment>();
				var ellipsiss = new List<Boolean>();
				var wrappingss = new List<Boolean>();

				// The column setup matches the online slip: each flag adds one header, alignment,
				// ellipsis and wrap entry.
				if (HasFlag(PrintOptions.PrintItemID))
				{
					cols.Add(Language.Get("print-label-item-name", ""));
					aligns.Add(Alignment.MiddleLeft);
					ellipsiss.Add(!HasFlag(PrintOptions.PrintItemNote));
					wrappingss.Add(HasFlag(PrintOptions.PrintItemNote));
				}
				if (HasFlag(PrintOptions.PrintItemNote))
				{
					cols.Add(Language.Get("print-label-item-note", ""));
					aligns.Add(Alignment.MiddleLeft);
					ellipsiss.Add(false);
					wrappingss.Add(true);
				}
				if (HasFlag(PrintOptions.PrintItemQuantity))
				{
					cols.Add(Language.Get("print-label-item-quantity", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemFee))
				{
					cols.Add(Language.Get("print-label-item-fee", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemPrice))
				{
					cols.Add(Language.Get("print-label-item-price", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}
				if (HasFlag(PrintOptions.PrintItemSubtotal))
				{
					cols.Add(Language.Get("print-label-item-subtotal", ""));
					aligns.Add(Alignment.MiddleRight);
					ellipsiss.Add(false);
					wrappingss.Add(false);
				}

				segItems.SetColumns(cols.ToArray());
				segItems.SetAligns(aligns.ToArray());
				segItems.CellSpacing = 5;
				segItems.DrawHeaderBorder = true;
				segItems.SetEllipsis(ellipsiss.ToArray());
				segItems.SetWraps(wrappingss.ToArray());

				var indexes = new Dictionary<UInt64, String>();
				var quantities = new Dictionary<UInt64, decimal>();
				var notes = new Dictionary<UInt64, String>();
				var fees = new Dictionary<UInt64, Price>();
				var prices = new Dictionary<UInt64, Price>();
				var sums = new Dictionary<UInt64, Price>();

				// Grouping is again by MenuItemID, with the name and price taken from the first
				// item seen.
				for (var i = 0; i < items.Length; i++)
				{
					var mid = items[i].MenuItemID;
					if (!indexes.ContainsKey(mid))
					{
						indexes[mid] = items[i].Name;
						quantities[mid] = 0;
						notes[mid] = "";
						fees[mid] = Price.Create(0, items[i].Price.Currency);
						prices[mid] = items[i].Price;
						sums[mid] = Price.Create(0, items[i].Price.Currency);
					}

					// Unlike the online slip, quantity here adds up Scale.
					quantities[mid] += items[i].Scale;
					notes[mid] += items[i].NoteText + "\n";
					fees[mid] += (new AppliedFee() + items[i].ExtraFee + items[i].Discount).ToFixed(items[i].Price) + (items[i].Price - prices[mid]);
					// For example, Scale 1.5 at price 4 adds 6 to the subtotal, plus that item's
					// fee and discount.
					sums[mid] += items[i].Scale * items[i].Price + (items[i].ExtraFee + items[i].Discount);
				}

				foreach (var p in indexes)
				{
					cols.Clear();
					if (HasFlag(PrintOptions.PrintItemID)) cols.Add(indexes[p.Key]);
					if (HasFlag(PrintOptions.PrintItemNote)) cols.Add(notes[p.Key]);
					if (HasFlag(PrintOptions.PrintItemQuantity)) cols.Add(quantities[p.Key].ToString());
					// Because quantity here is the summed Scale, the percentage base is scaled
					// too. For example, a fee of 3 on quantity 1.5 at price 4 gives 3 × 100 / 6 =
					// 50%.
					if (HasFlag(PrintOptions.PrintItemFee)) cols.Add((String)AppliedFee.Create(quantities[p.Key] * prices[p.Key] > 0 ? (fees[p.Key].ConvertTo((CurrencyData)null).Value * 100 / (quantities[p.Key] * prices[p.Key]).ConvertTo((CurrencyData)null).Value) : 0));
					if (HasFlag(PrintOptions.PrintItemPrice)) cols.Add((String)prices[p.Key]);
					if (HasFlag(PrintOptions.PrintItemSubtotal)) cols.Add((String)sums[p.Key]);
					segItems.AddRow(cols.ToArray());
				}

				var segFees = new TableFragment();
				// The fee section follows the same rules as the online slip: separate rows only
				// with details on and at least 0.01, otherwise one combined row.
				var curSum = GetOrderFees(order, items);
				if (curSum != null)
				{
					segFees.SetColumns(Language.Get("print-label-order-fees", ""), "");
					segFees.DrawHeaderBorder = true;
					segFees.SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
					segFees.SetWraps(true, false);
					segFees.CellSpacing = 5;

					var sfs = new AppliedFee();
					if (curSum != null)
					{
						for (var i = 0; i < curSum.Length; i++)
						{
							if (HasFlag(PrintOptions.PrintBillFeeDetails) && Math.Abs(curSum[i].ToFixed(order.TotalPrice).Value) >= 0.01m)
							{
								segFees.AddRow(curSum[i].Name, (String)curSum[i].ToFixed(order.TotalPrice));
							}
							else sfs += curSum[i];
						}
					}

					if (!HasFlag(PrintOptions.PrintBillFeeDetails) && Math.Abs(sfs.ToFixed(order.TotalPrice).Value) >= 0.01m)
					{
						segFees.AddRow(Language.Get("print-label-order-total-fees", "") + " (" + (String)sfs.ToPercentage(order.TotalPrice) + ")", (String)sfs.ToFixed(order.TotalPrice));
					}
				}

				var segTotal = new TableFragment();
				// The checkout bill sets Arial 10 for the total line. The online slip leaves the
				// header font unset.
				segTotal.HeaderFont = new Font("Arial", 10f);
				segTotal.SetColumns(Language.Get("print-label-order-total", ""), (String)order.CheckoutPrice);
				segTotal.SetAligns(Alignment.MiddleLeft, Alignment.MiddleRight);
				segTotal.DrawHeaderBorder = true;
				segTotal.CellSpacing = 5;

				var segFooter = new TableFragment();
				segFooter.SetColumns("");
				segFooter.SetAligns(Alignment.MiddleCenter);
				if (HasFlag(PrintOptions.PrintBillFooter) && Configuration.BillFooter != null)
				{
					segFooter.AddRow(Configuration.BillFooter);
				}

				var segHeaderImage = HasFlag(PrintOptions.PrintBillHeader) ? new ImageFragment(Path.Combine(Path.Combine(Framework.DataDirectory, "templates"), "bill-header.jpg")) : new ImageFragment(null);

				// Printers are chosen by area. When the table is unknown the area is 0, so only
				// printers listing area 0 match.
				var printers = Cache<UInt64, PrinterData>.Data.Where(i => i.AreaIDs != null && i.AreaIDs.Contains(workingArea)).ToArray();
				// With no printer for the area, every default printer is used.
				if (printers.Length == 0) printers = Cache<UInt64, PrinterData>.Data.Where(i => i.IsDefault).ToArray();

				// The page is built once and sent to each printer with only the width changed.
				var page = new PrintPage(0, segHeaderImage, segHeader, segExtra, segItems, segFees, segTotal, segFooter);
				var count = 0;
				// Every matching printer gets a copy, not just the first.
				for (var i = 0; i < printers.Length; i++)
				{
					page.Width = printers[i].PaperWidth;
					// count records how many printers reported success.
					if (page.Print(printers[i].Name)) count++;
				}

				// The unnamed printer at the default width is used only when no chosen printer
				// succeeded.
				if (count < 1)
				{
					page.Width = Configuration.DefaultPaperWidth;
					page.Print(null);
				}
			}
			catch (TypeInitializationException) { }
		}
	}
}
