/*
 * A cache keyed by ulong for identifiable, cloneable entries; RetriveClone looks an entry up with
 * a null fallback and returns its Clone(), or null when nothing is cached.
 */
using System;
using System.Collections.Generic;
using Shark.Runtime;
using RMS.Common;
using Shark;
using ProtoBuf;
using RMS.Runtime;
using RMS.Data;
using RMS.Net;
using Shark.Net;

namespace RMS.Runtime
{
	public abstract class RMSDataCache<T> : Cache<ulong, T>
		where T : class, IUniqueID, ICloneable<T>
	{
		public static T RetriveClone(ulong index)
		{
			var x = Retrive(index, null);

			return ((x != null) ? x.Clone() : null);
		}

		private static Dictionary<IndexKey, HashSet<ulong>> _Indexes = new Dictionary<IndexKey, HashSet<ulong>>();

		private struct IndexKey
		{
			public ulong ID;
			public Type Type;

		}
	}
}
