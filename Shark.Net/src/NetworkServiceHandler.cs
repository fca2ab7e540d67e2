using Shark.Components;
using Shark.Utilities;

namespace Shark.Net
{
	/// <summary>
	/// Adapts generic service requests to network ones, so derived handlers only ever see a
	/// NetworkServiceRequestInfo, even for requests that did not come over a connection.
	/// </summary>
	public abstract class NetworkServiceHandler<TData, TReturn> : ServiceHandler<TData, TReturn>, INetworkServiceHandler
	{
		protected abstract TReturn Process( NetworkServiceRequestInfo<TData> request );

		protected sealed override TReturn Process( ServiceRequestInfo<TData> request )
		{
			// A request that did not come from the network is wrapped with null connection,
			// request state and response state, so overrides must accept a null Connection.
			if ( !( request is NetworkServiceRequestInfo<TData> ) )
				request = new NetworkServiceRequestInfo<TData>( null, null, null, request.Data );
			return this.Process( request as NetworkServiceRequestInfo<TData> );
		}

		/// <summary>
		/// Computes the identifier of the given data.
		/// </summary>
		/// <param name="request">Data to compute its identifier</param>
		/// <returns>Identifier of the given request data</returns>
		protected sealed override int ComputeIdentifier( ServiceRequestInfo<TData> request )
		{
			if ( !( request is NetworkServiceRequestInfo<TData> ) )
				request = new NetworkServiceRequestInfo<TData>( null, null, null, request.Data );
			return this.ComputeIdentifier( request as NetworkServiceRequestInfo<TData> );
		}

		/// <summary>
		/// Computes the identifier of the given data.
		/// </summary>
		/// <param name="request">Data to compute its identifier</param>
		/// <returns>Identifier of the given request data</returns>
		protected virtual int ComputeIdentifier( NetworkServiceRequestInfo<TData> request )
		{
			var data = request.Data;
			// Null data yields identifier 0, so every request with null data shares one
			// identifier.
			return data?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// Determines how long will the given response be cached before becomming invalid
		/// </summary>
		/// <param name="request">Context, in which the response is received</param>
		/// <param name="response">The response needed to be cached</param>
		/// <returns>Caching time, in miliseconds</returns>
		protected sealed override int DetermineResponseCachingTime( ServiceRequestInfo<TData> request, TReturn response )
		{
			if ( !( request is NetworkServiceRequestInfo<TData> ) )
				request = new NetworkServiceRequestInfo<TData>( null, null, null, request.Data );
			return this.DetermineResponseCachingTime( request as NetworkServiceRequestInfo<TData>, response );
		}

		/// <summary>
		/// Determines how long will the given response be cached before becomming invalid
		/// </summary>
		/// <param name="request">Context, in which the response is received</param>
		/// <param name="response">The response needed to be cached</param>
		/// <returns>Caching time, in miliseconds</returns>
		protected virtual int DetermineResponseCachingTime( NetworkServiceRequestInfo<TData> request, TReturn response )
		{
			// Zero means the response is not cached.
			return 0; // No caching by default
		}
	}
}
