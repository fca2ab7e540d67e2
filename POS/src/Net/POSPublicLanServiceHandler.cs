/*
 * Reduces the network request info to a Process call taking just the connection and the data.
 */
using Shark;
using Shark.Net;

namespace POS.Net
{
	public abstract class POSPublicLanServiceHandler<TData, TReturn> : NetworkServiceHandler<TData, TReturn>
	{
		protected abstract TReturn Process(Connection connection, TData data);
		
		#region implemented abstract members of StandardServiceHandler

		/// <summary>
		/// Sealed, so subclasses implement only the two-argument overload.
		/// </summary>
		protected sealed override TReturn Process(NetworkServiceRequestInfo<TData> info)
		{
			return Process(info.Connection, info.Data);
		}
		#endregion
	}
}
