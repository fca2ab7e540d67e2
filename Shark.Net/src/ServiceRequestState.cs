using System;
using Shark.Net.Data;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.Net
{
	public sealed class ServiceRequestState : AsyncOperationState
	{
		/// <summary>
		/// Boxed as the callback state so one generic converter can turn the untyped completion
		/// into a typed callback.
		/// </summary>
		struct _CallbackConverterInfo<T>
		{
			public ServiceRequestCallack<T> Callback;
			public T OnFailure;
			public object State;
		}

		static void _CallbackConverter<T>( IAsyncOperationState result, object state )
		{
			var info = (_CallbackConverterInfo<T>) state;
			// On failure the callback gets the supplied OnFailure value in place of the response,
			// so the cast is made only when the request succeeded.
			info.Callback( ( result as ServiceRequestState ).Result, result.IsSucceed ? (T) result.Response : info.OnFailure, info.State );
		}

		internal void NotifyStart()
		{
			base.NotifyStart();
		}

		internal void NotifySuccess( RequestResult result, object response )
		{
			// Completion is checked under the lock so only the first success or failure sets
			// Result; later calls are ignored.
			lock ( this )
			{
				if ( IsCompleted )
					return;

				Result = result;
				NotifySuccess( response );
			}
		}

		internal void NotifyFailure( RequestResult result, Exception e = null )
		{
			lock ( this )
			{
				if ( IsCompleted )
					return;

				Result = result;
				base.NotifyFailure( e );
			}
		}

		/// <summary>
		/// Gets the result of the current request
		/// </summary>
		public RequestResult Result { get; private set; } = RequestResult.Unknown;

		/// <summary>
		/// Gets the type of instance expected to be the response of the current request
		/// </summary>
		public Type Expecting { get; private set; }

		internal ServiceRequestState( Type expecting )
		{
			Expecting = expecting;
		}

		/// <summary>
		/// Registers the given callback to be called upon the completion of the current request
		/// </summary>
		/// <param name="callback">Callback to be registered</param>
		/// <param name="state">State to be passed to the callback as the second argument</param>
		public void RegisterCallback<T>( ServiceRequestCallack<T> callback, object state = null, T onFailure = default( T ) )
		{
			if ( callback == null )
				throw new ArgumentNullException( nameof( callback ) );

			// Null callbacks are rejected before registration, since the converter invokes the
			// callback without checking it.
			base.RegisterCallback( _CallbackConverter<T>, new _CallbackConverterInfo<T>() { Callback = callback, OnFailure = onFailure, State = state } );
		}
	}
}
