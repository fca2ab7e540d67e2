using System;
using System.Linq;
using Shark.Components;

namespace Shark.Net
{
	/// <summary>
	/// Provides information about the context of a request which is being processed.
	/// </summary>
	/// <typeparam name="T">Type of the received request</typeparam>
	public class NetworkServiceRequestInfo<T> : ServiceRequestInfo<T>, INetworkServiceRequestInfo
	{
		/// <summary>
		/// Gets connection instance where the current data has been received from
		/// </summary>
		public Connection Connection { get; private set; } = null;

		/// <summary>
		/// Gets state assigned to the received request
		/// </summary>
		public object RequestState { get; private set; }

		/// <summary>
		/// Gets state to be assigned to the response of the received request
		/// </summary>
		public object ResponseState { get; private set; }

		/// <summary>
		/// Connection and both states may be null when the request was built locally rather than
		/// received.
		/// </summary>
		public NetworkServiceRequestInfo( Connection connection, object requestState, object responseState, T data ) : base( data )
		{
			Connection = connection;
			RequestState = requestState;
			ResponseState = responseState;
		}
	}
}
