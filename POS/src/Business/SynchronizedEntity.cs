using POS.Data;
using Shark.Components;
using Shark.Runtime;
using Shark.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using RMS.Data;
using POS.Net;
using RMS.Runtime;

namespace POS.Business
{
	/// <summary>
	/// Representing an entity to be synchronized.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class SynchronizedEntity<T> where T : class, IUniqueID, IHistorical, ICloneable<T>
    {
		/// <summary>
		/// Occurs when data updated.
		/// </summary>
		public static event Action DataUpdated;
		
		/// <summary>
		/// Gets timestamp of last data modification time.
		/// </summary>
		public static DateTime LastDataModifiedUtc
		{
			get
			{
				// Never earlier than RMSTime.BeginOfTime, also for an empty cache.
				var t = Cache<ulong, T>.LastEntryModifiedUtc;
				return t < RMSTime.BeginOfTime ? RMSTime.BeginOfTime : t;
			}
		}
		
		/// <summary>
		/// False only for null data, an unregistered type or a failed cache write; entries that
		/// need no change count as success.
		/// </summary>
		static bool _Update(T data)
		{
			if (data == null)
				return false;

			SynchronizedEntityOperator invoker = SynchronizationContractAttribute.Get<T>();
			if (invoker == null)
				return false;

			// The per-ID lock keeps the read of the cached entry and the write or delete together.
			return new Locker().Acquire<ulong, T>(data.ID).Process<bool>(() =>
			{
				if (invoker.IsValid(data))
				{
					var r = Cache<ulong, T>.Retrive(data.ID);
					// A missing entry is outdated against any data, so new data is inserted; equal
					// or newer cached data is kept.
					return invoker.IsOutdated(r, data) ? Cache<ulong, T>.Update(data.ID, data, data.LastUpdate) : true;
				}
				else
				{
					// Invalid data removes the cached entry, stamped with the incoming LastUpdate.
					if (Cache<ulong, T>.HasEntry(data.ID))
						return Cache<ulong, T>.Delete(data.ID, data.LastUpdate);

					return true;
				}
			});
		}
		
		/// <summary>
		/// Updates specified synchronized entity.
		/// </summary>
		/// <param name="data">The synchronized entity.</param>
		/// <returns></returns>
		public static bool Update(T data)
		{
			if (_Update(data))
			{
				// The data version is bumped and DataUpdated raised only on success.
				Host.UpdateDataVersion();
				DataUpdated?.Invoke();

				return true;
			}
			return false;
		}
		
		static bool _Update(params T[] data)
		{
			bool r = true;
			// No short-circuit: every item is processed even after a failure, and the result is
			// true only if all succeed. An empty array succeeds.
			foreach (var d in data)
				r &= _Update(d);

			return r;
		}

		/// <summary>
		/// Updates specified synchronized entities.
		/// </summary>
		/// <param name="data">The synchronized entities.</param>
		/// <returns></returns>
		public static bool Update(params T[] data)
		{
			if (_Update(data))
			{
				Host.UpdateDataVersion();
				DataUpdated?.Invoke();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Updates specified synchronized entities along with existing indexes. Any currently known type which does not exists in specified indexes will be removed.
		/// </summary>
		/// <param name="data">The synchronized entities.</param>
		/// <param name="existing">The existing data indexes.</param>
		/// <param name="generatedTime">The timestamp that indexes have been generated.</param>
		/// <returns></returns>
		public static bool Update(T[] data, ulong[] existing, DateTime generatedTime)
		{
			SynchronizedEntityOperator invoker = SynchronizationContractAttribute.Get<T>();
			if (invoker == null)
				return false;

			// A failed update stops here, before any deletion or change to the stored order.
			if (data != null && !_Update(data))
				return false;

			existing = existing == null ? new ulong[0] : existing;

			HashSet<ulong> ex = new HashSet<ulong>(existing);
			var indexes = Cache<ulong, T>.Indexes;

			bool r = true;

			// An unlisted entry is deleted only if it was last modified before generatedTime and
			// its operator allows deletion; entries changed after the list was generated are kept.
			foreach (var x in indexes)
				if (!(ex.Contains(x) ||
					(Cache<ulong, T>.GetLastModifiedUtc(x) >= generatedTime) ||
					!invoker.IsDeletable(Cache<ulong, T>.Retrive(x))))
					r &= Cache<ulong, T>.HasEntry(x) ? Cache<ulong, T>.Delete(x, generatedTime) : true;


			// The list is stored as the "order" for T even when some deletions failed.
			RMSStateCache<ulong[]>.Update<T>("order", existing);

			if (r)
			{
				Host.UpdateDataVersion();
				DataUpdated?.Invoke();
			}

			return r;
		}
	}

	/// <summary>
	/// Exposes required method and properties for a data type which is to be synchronized.
	/// </summary>
	public abstract class SynchronizedEntityOperator
	{
		/// <summary>
		/// Determines whether the specified data is valid or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public abstract bool IsValid(object data);

		/// <summary>
		/// Determines whether the specified data is less than another data or not.
		/// </summary>
		/// <param name="currentVersion">The current data.</param>
		/// <param name="otherVersion">The other data.</param>
		/// <returns>Returns true if the current data is less than the other specified data; otherwise returns false.</returns>
		public abstract bool IsOutdated(object currentVersion, object otherVersion);

		/// <summary>
		/// Determines whether the specified data is deletable or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public abstract bool IsDeletable(object data);

		/// <summary>
		/// Determines last data modification time in UTC time zone
		/// </summary>
		public abstract DateTime LastDataModifiedUtc { get; }
	}

	/// <summary>
	/// Performs basic required operations for a tyep to be used in data synchronization pool.
	/// </summary>
	public class SynchronizedEntityOperator<T> : SynchronizedEntityOperator where T : class, IHistorical, IUniqueID, ICloneable<T>
	{
		/// <summary>
		/// Determines whether the specified data is valid or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public virtual bool IsValid(T data)
		{
			return true;
		}

		/// <summary>
		/// Determines whether the specified data is less than another data or not.
		/// </summary>
		/// <param name="currentVersion">The current data.</param>
		/// <param name="otherVersion">The other data.</param>
		/// <returns></returns>
		public virtual bool IsOutdated(T currentVersion, T otherVersion)
		{
			// Strictly earlier: equal timestamps do not count as outdated, so an identical version
			// is not rewritten.
			return currentVersion.LastUpdate < otherVersion.LastUpdate;
		}

		/// <summary>
		/// Determines whether the specified data is deletable or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public virtual bool IsDeletable(T data)
		{
			return true;
		}

		/// <summary>
		/// Determines last data modification time in UTC time zone
		/// </summary>
		public sealed override DateTime LastDataModifiedUtc
		{
			get
			{
				var t = Cache<ulong, T>.LastEntryModifiedUtc;
				return t < RMSTime.BeginOfTime ? RMSTime.BeginOfTime : t;
			}
		}
		
		/// <summary>
		/// Determines whether the specified data is valid or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public sealed override bool IsValid(object data)
		{
			// Null, or data of another type, is never valid.
			if (data == null || !(data is T))
				return false;

			return IsValid((T)data);
		}

		/// <summary>
		/// Determines whether the specified data is deletable or not.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public sealed override bool IsDeletable(object data)
		{
			// A missing entry may always be deleted; data of another type never.
			if (data == null)
				return true;
			if (!(data is T))
				return false;

			return IsDeletable((T)data);
		}

		/// <summary>
		/// Determines whether the specified data is less than another data or not.
		/// </summary>
		/// <param name="currentVersion">The current data.</param>
		/// <param name="otherVersion">The other data.</param>
		/// <returns></returns>
		public sealed override bool IsOutdated(object currentVersion, object otherVersion)
		{
			// A missing current version is outdated against any T, which is what makes new entries
			// get inserted.
			if (currentVersion == null)
				return !(otherVersion == null) && otherVersion is T;

			if (otherVersion == null || !(currentVersion is T))
				return false;

			return IsOutdated((T)currentVersion, (T)otherVersion);
		}
	}
}
