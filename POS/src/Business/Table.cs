using POS.Data;
using RMS.Data;
using RMS.Common;
using RMS.Net;
using RMS.Runtime;
using POS.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Shark.Runtime;
using System.Text.RegularExpressions;

namespace POS.Business
{
	/// <summary>
	/// Representing a table
	/// </summary>
	public class Table : BusinessEntity<Table, RMS.Data.TableData>
	{
		/// <summary>
		/// Maps table IDs to the IDs of their orders; kept current by the order cache handler.
		/// </summary>
		private static POSIndexer _Indexer = new POSIndexer();

		/// <summary>
		/// IDs this client holds locks on, as last reported by the server; guarded by locking the
		/// list itself.
		/// </summary>
		private static List<ulong> _LockedTables = new List<ulong>();

		/// <summary>
		/// Gets time of last global table lock state UTC time zone
		/// </summary>
		public static DateTime LastLockModifiedUtc { get; private set; } = RMSTime.BeginOfTime;
		
		/// <summary>
		/// Gets searchable form of the object.
		/// </summary>
		public override string SearchableForm
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this table is free or not.
		/// </summary>
		public bool IsFree
		{
			get
			{
				// Free means no order qualifies as Order, not that the last order is finished.
				return Order == null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the table is serving or not.
		/// </summary>
		public bool IsServing
		{
			get
			{
				return Order != null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the table is locked or not.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				return Locker != null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the table is deleted or not.
		/// </summary>
		public bool IsDeleted
		{
			get
			{
				return (State & TableStates.Deleted) == TableStates.Deleted;
			}
		}

		/// <summary>
		/// Gets a value indicating whether current client has a lock on the table or not.
		/// </summary>
		public bool IsLockedByCurrentClient
		{
			get
			{
				return _HasAllLocks(this);
			}
		}

		/// <summary>
		/// Gets state of the object
		/// </summary>
		public TableStates State
		{
			get
			{
				return Data?.State ?? TableStates.None;
			}
		}

		/// <summary>
		/// Gets group identifier of the table.
		/// </summary>
		public ulong GroupID
		{
			get
			{
				return Data?.GroupID ?? 0;
			}
		}

		/// <summary>
		/// Gets an array of previous or current order of the table.
		/// </summary>
		public Order[] Orders
		{
			get
			{
				return BusinessEntity<Order, OrderData>.Get(_Indexer.Get(ID));
			}
		}

		/// <summary>
		/// Gets last served order of the table.
		/// </summary>
		public Order Order
		{
			get
			{
				var o = Orders;
				Order od = null;
				foreach (var o2 in o)
					if (o2.LastUpdate > (od?.LastUpdate ?? GlobalSettings.BeginOfTime))
						od = o2;

				return od;
			}
		}

		/// <summary>
		/// Gets the name of the table.
		/// </summary>
		public string Name
		{
			get
			{
				return Data?.Name ?? ("#" + ID);
			}
		}

		/// <summary>
		/// Gets display name of the table for list view.
		/// </summary>
		public string DisplayName
		{
			get
			{
				var d = Order;
				if (d == null || !d.IsOnline)
					return Name;

				var dt = d.ReservationDate;
				// Digits are stripped and the initials of the first comma-separated part are kept.
				// Example: "12 High Street, Town" gives "High Street", then "HS".
				var a = Regex.Replace(d.DeliveryAddress, "([0-9])", "").Trim(',', ' ').Split(',')[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < (a?.Length ?? 0); i++)
					a[i] = a[i].Substring(0, 1);

				// Three lines: the reservation date (dd/MM) if its day of month differs from
				// today's, otherwise its time; the initials; the distance in km.
				return (Shop.Now.Day != dt.Day ? dt.ToString("dd/MM") : dt.ToString("HH:mm")) + "\n" +
					String.Join("", a ?? new string[0]) + "\n" +
					d.DeliveryDistance + "km";
			}
		}

		/// <summary>
		/// Gets a value indiacting whether the table belongs to an online only area or not.
		/// </summary>
		public bool IsOnline
		{
			get
			{
				return Group?.IsOnlineOnly ?? false;
			}
		}

		/// <summary>
		/// Gets the staff which is using this table.
		/// </summary>
		public string Locker
		{
			get
			{
				return Data?.Locker;
			}
		}

		/// <summary>
		/// Gets group of the table.
		/// </summary>
		public TableGroup Group
		{
			get
			{
				return TableGroup.Get(Data?.GroupID ?? 0);
			}
		}

		/// <summary>
		/// Attempt to lock the table.
		/// </summary>
		/// <returns></returns>
		public bool Lock()
		{
			return Lock(new Table[] { this });
		}

		/// <summary>
		/// Attempt to lock the table asynchronously.
		/// </summary>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void LockASync(AsyncOperationCallback<bool> handler = null, object state = null)
		{
			LockASync(handler, state, new Table[] { this });
		}

		/// <summary>
		/// Attempt to unlock the table.
		/// </summary>
		/// <returns></returns>
		public bool Unlock()
		{
			return Unlock(new Table[] { this });
		}

		/// <summary>
		/// Attempt to unlock the table asynchronously.
		/// </summary>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void UnlockASync(AsyncOperationCallback<bool> handler = null, object state = null)
		{
			UnlockASync(handler, state, new Table[] { this });
		}

		/// <summary>
		/// Attempts to lock the specified tables.
		/// </summary>
		/// <returns></returns>
		public static bool Lock(params Table[] tables)
		{
			// Nothing is requested when every table is already held locally.
			if (_HasAllLocks(tables))
				return true;

			Identifier[] l = new Identifier[tables.Length];
			for (int i = 0; i < l.Length; i++)
				l[i] = tables[i];

			// The server answers with the tables this client now holds; null means the request
			// failed.
			var nl = Net.Client.RequestRMS<Identifier[], TableData[]>("POS.Table.Lock_5_0_1000", l, null);
			if (nl == null)
				return false;

			// The local set is replaced by the server's answer, so the result is true only if
			// every requested table is in it.
			_Lock(nl);
			return _HasAllLocks(tables);
		}

		/// <summary>
		/// Attempt to lock specified tables asynchronously.
		/// </summary>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		/// <param name="tables">List of tables.</param>
		public static void LockASync(AsyncOperationCallback<bool> handler, object state, params Table[] tables)
		{
			Parallel.Start(() => 
			{
				var r = Lock(tables);
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Attempt to lock specified tables asynchronously.
		/// </summary>
		/// <param name="tables">List of tables.</param>
		public static void LockASync(params Table[] tables)
		{
			LockASync(null, null, tables);
		}

		/// <summary>
		/// Attempts to unlock the specified tables.
		/// </summary>
		/// <returns></returns>
		public static bool Unlock(params Table[] tables)
		{
			// Returns false without a request when none of the tables is held.
			if (!_HasLockOnAny(tables))
				return false;

			// All local locks are dropped, not only those of the given tables, before the request
			// is sent.
			_ClearTableLocks();

			Identifier[] l = new Identifier[tables.Length];
			for (int i = 0; i < l.Length; i++)
				l[i] = tables[i];

			var ul = Net.Client.RequestRMS<Identifier[], TableData[]>("POS.Table.Unlock_5_0_1000", l, null);
			
			// True whatever the server replies, once any of the tables was held.
			return true;
		}

		/// <summary>
		/// Attempt to unlock specified tables asynchronously.
		/// </summary>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		/// <param name="tables">List of tables.</param>
		public static void UnlockASync(AsyncOperationCallback<bool> handler, object state, params Table[] tables)
		{
			Parallel.Start(() =>
			{
				var r = Unlock(tables);
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Attempt to unlock specified tables asynchronously.
		/// </summary>
		/// <param name="tables">List of tables.</param>
		public static void UnlockASync(params Table[] tables)
		{
			UnlockASync(null, null, tables);
		}

		/// <summary>
		/// Attempts to move order from this table to another.
		/// </summary>
		/// <param name="target">The target table to move order to.</param>
		/// <returns></returns>
		public bool MoveOrderTo(Table target)
        {
            var o = Order;
            if (o != null)
            {
                return o.MoveTo(target);
            }
            return false;
        }

		/// <summary>
		/// Attempts asynchronously to move order from this table to another.
		/// </summary>
		/// <param name="target">The target table to move order to.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void MoveOrderToASync(Table target, AsyncOperationCallback<bool> handler = null, object state = null)
		{
			var o = Order;
			if (o != null)
			{
				o.MoveToASync(target, handler, state);
			}
			else handler?.Invoke(false, state);
		}

		/// <summary>
		/// Attempts to merge order of this table into the target table.
		/// </summary>
		/// <param name="table">The target table to merge order into.</param>
		public bool MergeOrderTo(Table table)
		{
			var o = Order;
			// Both tables need an order; otherwise the result is false without a request.
			var t = table.Order;
			if (o != null && t != null)
			{
				return o.MergeTo(t);
			}
			return false;
		}

		/// <summary>
		/// Attempts asynchronously to merge order of this table into the target table.
		/// </summary>
		/// <param name="table">The target table to merge order into.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void MergeOrderToASync(Table table, AsyncOperationCallback<bool> handler = null, object state = null)
		{
			var o = Order;
			var t = table.Order;
			if (o != null && t != null)
			{
				o.MergeToASync(t, handler, state);
			}
			else handler?.Invoke(false, state);
		}

		/// <summary>
		/// Attempts to split order of this table into the target table.
		/// </summary>
		/// <param name="target">The target table to split order to.</param>
		/// <param name="items">Items of current order.</param>
		/// <returns></returns>
		public bool SplitOrderTo(Table target, OrderedItem[] items)
		{
			var o = Order;
			if (o != null)
			{
				return o.SplitTo(target, items);
			}
			return false;
		}

		/// <summary>
		/// Attempt to split order of this table into the target table asynchronously.
		/// </summary>
		/// <param name="target">The target table to split order to.</param>
		/// <param name="items">Items of current order.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void SplitOrderToASync(Table target, OrderedItem[] items, AsyncOperationCallback<bool> handler = null, object state = null)
		{
			var o = Order;
			if (o != null)
			{
				o.SplitToASync(target, items, handler, state);
			}
			else handler?.Invoke(false, state);
		}

		/// <summary>
		/// Attempts to add items to current order of this table.
		/// </summary>
		/// <param name="items">Items to add.</param>
		public bool AddItems(OrderingItem[] items)
		{
			// With no order yet, one is created under a lock on this table; if validation or
			// locking fails, nothing is sent.
			if (Order == null)
			{
				var ocd = new OrderCreateData(this, items);
				if (!ocd.IsValid || !Lock())
					return false;
				var r = Net.Client.RequestRMS<OrderCreateData, OrderResultData>("POS.Order.Create_5_0_1000", ocd, null);
				// The lock is released in the background whether or not creation succeeded.
				UnlockASync();
				return r != null;
			}
			else
			{
				return Order.AddItems(items);
			}
		}

		/// <summary>
		/// Attempt asynchronously to add items to current order of this table.
		/// </summary>
		/// <param name="items">Items to add.</param>
		/// <param name="handler">The operation callback.</param>
		/// <param name="state">The user defined argument carried to operation callback.</param>
		public void AddItemsASync(OrderingItem[] items, AsyncOperationCallback<bool> handler = null, object state = null)
		{
			Parallel.Start(() =>
			{
				var r = AddItems(items);
				handler?.Invoke(r, state);
			});
		}

		/// <summary>
		/// Gets or sets current table.
		/// </summary>
		public static Table Current { get; set; } = null;

		#region Internals

		internal static void _Initialize()
		{
			CacheEntry<ulong, OrderData>.EntryModified += _EntryModified;
			CacheEntry<ulong, TableData>.EntryModified += _EntryModified;

			// Orders must be indexed before the tables go through Update below, because a deleted
			// table stays valid only while it has orders.
			var r = BusinessEntity<Order, OrderData>.All;
			foreach (var r2 in r)
			{
				_Indexer.Add(r2.TableID, r2.ID);
			}

			var t = Cache<ulong, TableData>.Data;
			foreach (var t2 in t)
			{
				// Lock state from a previous run is discarded at startup.
				t2.LastLockChanged = RMSTime.BeginOfTime;
				t2.Locker = null;
			}

			LastLockModifiedUtc = RMSTime.BeginOfTime;
			// Table data counts equal timestamps as outdated, so these entries are written back
			// even though their LastUpdate is unchanged.
			SynchronizedEntity<TableData>.Update(t);
		}

		/// <summary>
		/// LastLockModifiedUtc only moves forward here; only _Initialize resets it.
		/// </summary>
		static void _EntryModified(CacheEntry<ulong, TableData> entry, CacheEntryActions committed)
		{
			TableData d;
			if (!entry.TryRetriveData(out d))
				return;
			if (d != null && d.LastLockChanged > LastLockModifiedUtc)
			{
				LastLockModifiedUtc = d.LastLockChanged;
			}
		}

		/// <summary>
		/// An update first drops the entry's old mapping and then re-adds it under its current
		/// TableID, so an order moved to another table is indexed there.
		/// </summary>
		static void _EntryModified(CacheEntry<ulong, OrderData> entry, CacheEntryActions committed)
		{
			OrderData d;

			switch (committed)
			{
				case CacheEntryActions.Insert:
					d = entry.Data;
					if (d == null)
						break;
					_Indexer.Add(d.TableID, d.ID);
					break;
				case CacheEntryActions.Update:
					_Indexer.Remove(entry.Index);
					d = entry.Data;
					if (d == null)
						break;
					_Indexer.Add(d.TableID, d.ID);
					break;
				case CacheEntryActions.Delete:
					_Indexer.Remove(entry.Index);
					break;

			}
		}

		/// <summary>
		/// Replaces the whole set; null clears it.
		/// </summary>
		static void _Lock(params IUniqueID[] tables)
		{
			lock (_LockedTables)
			{
				_LockedTables.Clear();

				if (tables == null)
					return;
				for (int i = 0; i < tables.Length; i++)
					if (tables[i] != null)
						_LockedTables.Add(tables[i].ID);
			}
		}
		
		internal static void _ClearTableLocks()
		{
			lock (_LockedTables)
			{
				_LockedTables.Clear();
			}
		}

		internal static bool _HasLockOnAny(params IUniqueID[] tables)
		{
			lock (_LockedTables)
			{
				if (tables == null)
					return false;

				for (int i = 0; i < tables.Length; i++)
					if (tables[i] != null && _LockedTables.Contains(tables[i].ID))
						return true;
			}
			return false;
		}

		/// <summary>
		/// Null entries are skipped, so an empty array or one holding only nulls counts as fully
		/// locked; a null array does not.
		/// </summary>
		internal static bool _HasAllLocks(params IUniqueID[] tables)
		{
			lock (_LockedTables)
			{
				if (tables == null)
					return false;

				for (int i = 0; i < tables.Length; i++)
					if (tables[i] != null && !_LockedTables.Contains(tables[i].ID))
						return false;
			}
			return true;
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// Operator of table type.
		/// </summary>
		public class Operator : SynchronizedEntityOperator<TableData>
		{

			/// <summary>
			/// Determines whether the specified data is valid or not.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns></returns>
			public override bool IsValid(TableData data)
			{
				// A deleted table stays valid while any order refers to it.
				return (data.State & TableStates.Deleted) != TableStates.Deleted || _Indexer.Count(data.ID) > 0;
			}

			/// <summary>
			/// Determines whether the specified data is less than another data or not.
			/// </summary>
			/// <param name="currentVersion">The current data.</param>
			/// <param name="otherVersion">The other data.</param>
			/// <returns></returns>
			public override bool IsOutdated(TableData currentVersion, TableData otherVersion)
			{
				// Outdated when the incoming data is at least as new in either timestamp, so equal
				// versions are rewritten and a newer lock change alone is enough.
				return currentVersion.LastUpdate <= otherVersion.LastUpdate || currentVersion.LastLockChanged <= otherVersion.LastLockChanged;
			}

			/// <summary>
			/// Determines whether the specified data is deletable or not.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns></returns>
			public override bool IsDeletable(TableData data)
			{
				// Only tables with no indexed orders may be removed by a full synchronization.
				return _Indexer.Count(data.ID) < 1;
			}
		}

		#endregion
	}
}
