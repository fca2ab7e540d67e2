/*
 * Keeps shared runtime state: the last known states of recently finished orders and items, a
 * per-day request counter, and the rules that decide which configured fees apply at a given time.
 * Each state dictionary is guarded by a lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
		/// One bit per weekday, from Monday 0x2 through Sunday 0x80, matched against a fee's
		/// ApplyingDays mask. Bit 0x1 is not used.
		/// </summary>
		private static Dictionary<DayOfWeek, Int32> DOW = new Dictionary<DayOfWeek, Int32>
		{
			{ DayOfWeek.Monday, 0x2 },
			{ DayOfWeek.Tuesday, 0x4 },
			{ DayOfWeek.Wednesday, 0x8 },
			{ DayOfWeek.Thursday, 0x10 },
			{ DayOfWeek.Friday, 0x20 },
			{ DayOfWeek.Saturday, 0x40 },
			{ DayOfWeek.Sunday, 0x80 }
		};

		private static Dictionary<UInt64, OrderStates> FinishedOrders = new Dictionary<UInt64, OrderStates>();

		private static Dictionary<UInt64, OrderedItemStates> FinishedItems = new Dictionary<UInt64, OrderedItemStates>();

		public static void StoreStates(params OrderData[] orders)
		{
			lock (FinishedOrders)
			{
				for (var i = 0; i < orders.Length; i++) FinishedOrders[orders[i].ID] = orders[i].State;
				// Once there are more than 100 entries, keys are removed from the front of the
				// dictionary's key enumeration until exactly 100 remain.
				if (FinishedOrders.Count > 100)
				{
					var keys = new UInt64[FinishedOrders.Count];
					FinishedOrders.Keys.CopyTo(keys, 0);
					for (var i = 0; i < keys.Length - 100; i++) FinishedOrders.Remove(keys[i]);
				}
			}
		}

		public static void StoreStates(params OrderedItemData[] items)
		{
			lock (FinishedItems)
			{
				for (var i = 0; i < items.Length; i++) FinishedItems[items[i].ID] = items[i].State;
				if (FinishedItems.Count > 100)
				{
					var keys = new UInt64[FinishedItems.Count];
					FinishedItems.Keys.CopyTo(keys, 0);
					for (var i = 0; i < keys.Length - 100; i++) FinishedItems.Remove(keys[i]);
				}
			}
		}

		public static OrderStates GetStoredOrderState(UInt64 id)
		{
			lock (FinishedOrders)
			{
				// Unknown IDs, including ones already trimmed away, report None.
				return FinishedOrders.ContainsKey(id) ? FinishedOrders[id] : OrderStates.None;
			}
		}

		public static OrderedItemStates GetStoredItemState(UInt64 id)
		{
			lock (FinishedItems)
			{
				return FinishedItems.ContainsKey(id) ? FinishedItems[id] : OrderedItemStates.None;
			}
		}

		private static Boolean HasFlag(PrintOptions flags)
		{
			// True only when every bit in flags is set, so an empty flags value always gives true.
			return (Configuration.PrintOptions & flags) == flags;
		}

		private static Int32 GetNextCheckoutID(DateTime day)
		{
			var dir = Path.Combine(Framework.DataDirectory, "orders");
			dir = Path.Combine(dir, day.ToString("yyMMdd"));
			// The number is one more than the count of saved order files for that day, so the
			// first order of a day gets 1.
			return Directory.Exists(dir) ? Directory.GetFiles(dir, "*.o").Length + 1 : 1;
		}

		/// <summary>
		/// Synchronized so that concurrent callers cannot read the same counter value and get
		/// duplicate IDs.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static Int32 GetNextRequestID()
		{
			var d = RMS.Runtime.RMSTime.UtcNow.AddHours(Configuration.TimeZoneOffset);
			var now = d.AddHours(-d.Hour);
			now = now.AddMinutes(-now.Minute);
			now = now.AddMilliseconds(-now.Millisecond);
			now = now.AddHours(Configuration.OpenTime.Hour);
			now = now.AddMinutes(Configuration.OpenTime.Minute);
			// Uses the same business-day rule as SaveOrder: before the open time, the previous
			// day's counter is used. A day without a stored counter starts at 1.
			if (d < now) d = d.AddDays(-1);
			var id = RMS.Runtime.RMSStateCache<Int32>.Retrive(d.ToString("yyMMdd"), 0) + 1;
			RMS.Runtime.RMSStateCache<Int32>.Update(d.ToString("yyMMdd"), id);
			return id;
		}

		public static AppliedFee[] GetApplyingFeesAt(DateTime time, FeeTypes type)
		{
			var fs = Cache<UInt64, FeeData>.Data;
			var cs = new List<AppliedFee>();

			for (var i = 0; i < fs.Length; i++)
			{
				// A fee passes this step when its type shares a bit with type and its weekday bit
				// is set.
				if ((fs[i].Type & type) == 0) continue;
				if (((Int32)fs[i].ApplyingDays & DOW[time.DayOfWeek]) == 0) continue;
				// The month, day and hour windows are inclusive. When start exceeds end the window
				// wraps, so StartMonth 11 and EndMonth 2 accept November through February and
				// reject months 3 to 10.
				if (fs[i].StartMonth > fs[i].EndMonth)
				{
					if (fs[i].EndMonth < time.Month && time.Month < fs[i].StartMonth) continue;
				}
				else
				{
					if (fs[i].StartMonth > time.Month || time.Month > fs[i].EndMonth) continue;
				}
				if (fs[i].StartDay > fs[i].EndDay)
				{
					if (fs[i].EndDay < time.Day && time.Day < fs[i].StartDay) continue;
				}
				else
				{
					if (fs[i].StartDay > time.Day || time.Day > fs[i].EndDay) continue;
				}
				// Minutes become a fraction of an hour, so 14:30 compares as 14.5.
				var hour = time.Hour + time.Minute / 60.0;
				if (fs[i].StartHour > fs[i].EndHour)
				{
					if (fs[i].EndHour < hour && hour < fs[i].StartHour) continue;
				}
				else
				{
					if (fs[i].StartHour > hour || fs[i].EndHour < hour) continue;
				}
				cs.Add(AppliedFee.Create(fs[i]));
			}

			return cs.ToArray();
		}
	}
}
