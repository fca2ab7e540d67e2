using POS.Data;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using POS.Runtime;
using Shark.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

namespace POS.Business
{
	/// <summary>
	/// Representing a table group
	/// </summary>
	public class TableGroup : BusinessEntity<TableGroup, TableGroupData>
	{
		/// <summary>
		/// Maps group IDs to the IDs of their tables.
		/// </summary>
		private static POSIndexer _Indexer = new POSIndexer();
		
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
		/// Gets an array of tables which are registered for this group.
		/// </summary>
		public Table[] Tables
        {
            get { return Table.Get(_Indexer.Get(ID)); }
        }

		/// <summary>
		/// Gets name of the group
		/// </summary>
		public string Name
        {
            get
            {
				return Data?.Name ?? String.Empty;
            }
        }

		/// <summary>
		/// Gets a value indiacting whether the group is a online only group or not.
		/// </summary>
		public bool IsOnlineOnly
		{
			get
			{
				return Data?.IsOnlineOnly ?? false;
			}
		}

		#region Internals

		/// <summary>
		/// Until this runs the indexer is empty, so every group counts as invalid in
		/// Operator.IsValid.
		/// </summary>
		internal static void _Initialize()
		{
			CacheEntry<ulong, TableData>.EntryModified += _EntryModified;

			var r = Table.All;
			foreach (var r2 in r)
				_Indexer.Add(r2.GroupID, r2.ID);
		}

		static void _EntryModified(CacheEntry<ulong, TableData> entry, CacheEntryActions committed)
		{
			TableData d;

			switch (committed)
			{
				case CacheEntryActions.Insert:
					d = entry.Data;
					if (d == null)
						break;
					_Indexer.Add(d.GroupID, d.ID);
					break;
				case CacheEntryActions.Update:
					// An update drops the old mapping and re-adds it under the current GroupID, so
					// a table moved between groups is indexed there.
					_Indexer.Remove(entry.Index);
					d = entry.Data;
					if (d == null)
						break;
					_Indexer.Add(d.GroupID, d.ID);
					break;
				case CacheEntryActions.Delete:
					_Indexer.Remove(entry.Index);
					break;

			}
		}

		#endregion

		#region Nested classes

		/// <summary>
		/// Operator of table group type.
		/// </summary>
		public class Operator : SynchronizedEntityOperator<TableGroupData>
		{
			/// <summary>
			/// Determines whether the specified data is valid or not.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns></returns>
			public override bool IsValid(TableGroupData data)
			{
				// A group without tables is invalid, so synchronization removes it.
				return _Indexer.Count(data.ID) > 0;
			}

			/// <summary>
			/// Determines whether the specified data is deletable or not.
			/// </summary>
			/// <param name="data">The data.</param>
			/// <returns></returns>
			public override bool IsDeletable(TableGroupData data)
			{
				// Deletable exactly when invalid.
				return !IsValid(data);
			}
		}

		#endregion
	}
}
