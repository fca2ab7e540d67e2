/*
 * Holds a shared lock object for configuration and checks whether a client holds the locks on a
 * set of tables.
 */
using System;
using ProtoBuf;
using RMS.Net;

namespace POS.Common
{
	static partial class HostHelper
	{
		static HostHelper()
		{
			ConfigurationLock = new Object();
		}

		public static object ConfigurationLock
		{
			get;
			private set;
		}

		public static bool ClientHasLocks(int clientID, params Business.Table[] tables)
		{
			// Returns true only when tables is non-empty, contains no null, and every table shares
			// one Locker equal to clientID as text.
			if (tables.Length == 0 || tables[0] == null) return false;
			var id = tables[0];
			for (var i = 0; i < tables.Length; i++)
			{
				if (tables[i] == null) return false;
				if (tables[i].Locker != id.Locker) return false;
			}
			if (id.Locker != clientID.ToString()) return false;
			return true;
		}
	}
}
