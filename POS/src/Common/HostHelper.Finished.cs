/*
 * Stores finished orders as files in per-business-day folders under the data directory's orders
 * folder, and reads them back. SaveOrder writes a length-prefixed OrderData followed by the
 * OrderedItemData array; GetFinishedOrders and GetGrossAmount read that same layout and skip files
 * that fail to read or deserialize. Folder names are yyMMdd, and each file name starts with its
 * folder name, then a four-digit checkout number, the table and the order ID. GetFinishedOrderDays
 * also prunes every day folder beyond the seven it returns.
 */
using System;
using System.Collections.Generic;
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
		private static String GetOrderFilePath(String file)
		{
			// The name must have its first hyphen at index 6, right after the yyMMdd prefix that
			// names its folder. The two full-path checks return null unless the day folder sits
			// directly under orders and the file sits directly inside that folder, so separators
			// or ".." cannot reach anywhere else.
			if (file.IndexOf("-") != 6) return null;
			var root = Path.GetFullPath(Path.Combine(Framework.DataDirectory, "orders"));
			var dir = Path.GetFullPath(Path.Combine(root, file.Substring(0, 6)));
			if (!String.Equals(Path.GetDirectoryName(dir), root, StringComparison.OrdinalIgnoreCase)) return null;
			var path = Path.GetFullPath(Path.Combine(dir, file));
			if (!String.Equals(Path.GetDirectoryName(path), dir, StringComparison.OrdinalIgnoreCase)) return null;
			return path;
		}

		public static Boolean DeleteOrder(String file)
		{
			var path = GetOrderFilePath(file);
			if (path == null) return false;

			try
			{
				// File.Delete does not throw for a missing file, so a valid name for a file that
				// is not there still returns true.
				File.Delete(path);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public static DateTime[] GetFinishedOrderDays()
		{
			var root = Path.Combine(Framework.DataDirectory, "orders");
			if (!Directory.Exists(root)) return new DateTime[0];
			var dirs = Directory.GetDirectories(root);
			var days = new List<DateTime>();

			// Walks the folder list from its end. While fewer than seven days are collected,
			// unparsable names are skipped; once seven are held, every remaining folder is deleted
			// recursively, ignoring access and IO errors.
			for (var i = dirs.Length - 1; i > -1; i--)
			{
				if (days.Count < 7)
				{

					dirs[i] = Path.GetFileName(dirs[i]);
					Int32 day;
					// The yyMMdd name is read as a number, so 231207 gives year 2000 + 23, month
					// 12, day 7.
					if (Int32.TryParse(dirs[i], out day)) days.Add(new DateTime(day / 10000 + 2000, day % 10000 / 100, day % 100, 0, 0, 0));
				}
				else
				{
					try
					{
						Directory.Delete(dirs[i], true);
					}
					catch (UnauthorizedAccessException) { }
					catch (IOException) { }
				}
			}

			return days.ToArray();
		}

		public static Int32 CountFinishedOrders(DateTime day)
		{
			var path = Path.Combine(Framework.DataDirectory, "orders");
			path = Path.Combine(path, day.ToString("yyMMdd"));

			return Directory.Exists(path) ? Directory.GetFiles(path, "*.o").Length : 0;
		}

		public static FinishedOrder[] GetFinishedOrders(DateTime day, Int32 limit, Int32 offset)
		{
			var root = Path.Combine(Framework.DataDirectory, "orders");
			var list = new List<FinishedOrder>();
			root = Path.Combine(root, day.ToString("yyMMdd"));
			if (!Directory.Exists(root)) return new FinishedOrder[0];
			var files = Directory.GetFiles(root, "*.o");

			// Files are taken from the end of the listing backward, so offset 0 starts at the last
			// file. A file that cannot be read still uses up one place in the window.
			var end = Math.Min(files.Length, offset + limit);
			for (var i = offset; i < end; i++)
			{
				OrderData order = null;
				OrderedItemData[] items = null;

				try
				{
					var stream = new MemoryStream(File.ReadAllBytes(files[files.Length - i - 1]));
					order = Serializer.Default.DeserializeWithLengthPrefix<OrderData>(stream);
					items = Serializer.Default.DeserializeWithLengthPrefix<OrderedItemData[]>(stream);
					stream.Close();
				}
				catch (IOException)
				{
					continue;
				}
				catch (SerializationException)
				{
					continue;
				}

				if (order == null)
				{
					continue;
				}
				else if (order != null && items != null) list.Add(FinishedOrder.Create(Path.GetFileNameWithoutExtension(files[files.Length - i - 1]), order, items, GetOrderFees(order, items)));
			}

			return list.ToArray();
		}

		public static Price GetGrossAmount(Staff staff, DateTime from, DateTime to)
		{
			var cost = Price.Create(0, (CurrencyData)Configuration.DefaultCurrency);
			if (staff == null) return cost;

			var path = Path.Combine(Framework.DataDirectory, "orders");

			// Days are stepped by comparing yyMMdd strings. After the first day, from is moved to
			// midnight of the next day, so only the first day's filter uses the caller's time of
			// day.
			while (String.Compare(from.ToString("yyMMdd"), to.ToString("yyMMdd")) <= 0)
			{
				var p = Path.Combine(path, from.ToString("yyMMdd"));
				if (!Directory.Exists(p))
				{
					from = from.AddHours(-from.Hour).AddMinutes(-from.Minute).AddSeconds(-from.Second).AddMilliseconds(-from.Millisecond).AddDays(1);
					continue;
				}

				var files = Directory.GetFiles(p, "*.o");
				for (var i = 0; i < files.Length; i++)
				{
					OrderData order = null;
					try
					{
						var stream = new MemoryStream(File.ReadAllBytes(files[i]));
						order = Serializer.Default.DeserializeWithLengthPrefix<OrderData>(stream);
						stream.Close();
					}
					catch (IOException)
					{
						continue;
					}
					catch (SerializationException)
					{
						continue;
					}

					if (order == null) continue;

					// An order counts only when its last staff is this staff and its last update,
					// shifted to local time, lies in [from, to). Only the stored checkout price is
					// added; items are not read.
					if (order.LastStaffID == staff.ID && order.LastUpdate.AddHours(Configuration.TimeZoneOffset) >= from && order.LastUpdate.AddHours(Configuration.TimeZoneOffset) < to)
						cost += order.CheckoutPrice;
				}

				from = from.AddHours(-from.Hour).AddMinutes(-from.Minute).AddSeconds(-from.Second).AddMilliseconds(-from.Millisecond).AddDays(1);
			}

			return cost;
		}

		public static String SaveOrder(OrderData order, OrderedItemData[] items)
		{
			var root = Path.Combine(Framework.DataDirectory, "orders");
			// The business day starts at the configured open time. With opening at 06:00, an order
			// updated at 02:30 local time is filed under the previous day's folder.
			var day = order.LastUpdate.AddHours(Configuration.TimeZoneOffset);
			day = day.AddHours(-day.Hour);
			day = day.AddMinutes(-day.Minute);
			day = day.AddMilliseconds(-day.Millisecond);
			day = day.AddHours(Configuration.OpenTime.Hour);
			day = day.AddMinutes(Configuration.OpenTime.Minute);
			if (order.LastUpdate.AddHours(Configuration.TimeZoneOffset) < day) day = day.AddDays(-1);
			root = Path.Combine(root, day.ToString("yyMMdd"));
			if (!Directory.Exists(root))
			{
				try
				{
					Directory.CreateDirectory(root);
				}
				catch (IOException)
				{
					return null;
				}
			}

			var table = Cache<UInt64, TableData>.Retrive(order.TableID);
			var exists = Directory.GetFiles(root, "*-" + order.ID + ".o");
			// An order that is already saved keeps and overwrites its file. Otherwise a new name
			// is built from the day's next checkout number, padded to four digits, and the table
			// name, or the raw table ID when the table is not cached.
			var name = exists.Length == 0 ? day.ToString("yyMMdd") + "-" + GetNextCheckoutID(day).ToString("0000") + "-" + (table == null ? order.TableID.ToString() : table.Name) + "-" + order.ID + ".o" : Path.GetFileName(exists[0]);
			var path = Path.Combine(root, name);

			try
			{
				var stream = new MemoryStream();
				Serializer.Default.SerializeWithLengthPrefix<OrderData>(stream, order);
				Serializer.Default.SerializeWithLengthPrefix<OrderedItemData[]>(stream, items);
				File.WriteAllBytes(path, stream.ToArray());
				stream.Close();

				// Returns the file name, not the full path. Null means the folder could not be
				// created or the write failed.
				return name;
			}
			catch (IOException)
			{
				return null;
			}
			catch (SerializationException)
			{
				return null;
			}
		}
	}
}
