using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Shark.Components;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark
{
	/// <summary>
	/// Provide access to a service and exposes some statistical information about performance
	/// </summary>
	public sealed class Service
	{
		#region For invoke

		/// <summary>
		/// Only one handler instance serves every call of this service, so Process may run on
		/// several threads at once; the counters below are guarded by lock(this).
		/// </summary>
		private IServiceHandler _Handler = null;
		
		/// <summary>
		/// Total number of times this service was (being) invoked
		/// </summary>
		public long InvocationCount { get; private set; } = 0;

		/// <summary>
		/// Total number of times this service was (being) performed
		/// </summary>
		public long ExecutionCount { get; private set; } = 0;

		#endregion

		#region For registration for managed memory caching

		/// <summary>
		/// Key=>(Request identifier), Value=>(Execution state of the service).
		/// </summary>
		private Dictionary<int, ServiceExecutionState> _ManagedExecutionStates = new Dictionary<int, ServiceExecutionState>();

		#endregion

		#region Initialization

		/// <summary>
		/// Subscribes to Framework.Stopped and never unsubscribes, so the static event keeps every
		/// Service alive for the life of the process.
		/// </summary>
		internal Service(int id, string name, IServiceHandler handler)
		{
			ID = id;
			Name = name;
			_Handler = handler;

			// Register framework-listening events
			Framework.Stopped += Framework_Stopped;
		}

		#endregion

		#region Event handler

		/// <summary>
		/// Handle when <see cref="Framework"/> is stopped
		/// </summary>
		private void Framework_Stopped()
		{
			// Fails every pending or running state so callers blocked in Process stop waiting,
			// then forgets all entries, cached ones included.
			lock(_ManagedExecutionStates)
			{
				foreach (KeyValuePair<int, ServiceExecutionState> state in _ManagedExecutionStates)
					if (!state.Value.IsCompleted){
						// A state still waiting never reached the handler, so it gets
						// NotProcessedServiceException; a state already started gets the plain
						// ServiceException.
						ServiceException exception = state.Value.IsWaiting ? new NotProcessedServiceException("Framework is stopped") : new ServiceException("Framework is stopped");
						state.Value.NotifyFailure(exception);
					}
				_ManagedExecutionStates.Clear();
			}
		}

		#endregion

		#region For handling

		/// <summary>
		/// Carries everything the worker needs through the single object parameter of _ExecuteTask;
		/// boxing copies the struct, so fields set afterwards are not seen.
		/// </summary>
		private struct _ExecutionInfo
		{
			public Service Service;
			public IServiceRequestInfo Request;
			public int RequestDistinctIdenfitifer;
			public ServiceExecutionState ExecutionState;
			public bool Synchronized;
		}

		/// <summary>
		/// Execution procedure for later caching
		/// </summary>
		/// <param name="state">A "_ExecutionInfo" structure</param>
		private static void _ExecuteTask(object state)
		{
			// Taken before the try so the finally can measure elapsed time even when the handler
			// throws.
			DateTime now = DateTime.UtcNow;

			try
			{
				_ExecutionInfo info = (_ExecutionInfo)state;
				// Counted when execution begins, not per caller: ten callers sharing one
				// identifier give InvocationCount 10 and ExecutionCount 1.
				lock(info.Service) info.Service.ExecutionCount++;	// Add total number of performance

				// Start notification
				info.ExecutionState.NotifyStart();

				// Runs outside every lock, so callers that join this identifier only block on the
				// state, not on the dictionary.
				object response = info.Service._Handler.Process(info.Request);
				info.ExecutionState.NotifySuccess(response);
			}
			catch (Exception e)
			{
				// The cast is repeated in catch and finally because the local from the try block
				// is out of scope there.
				_ExecutionInfo info = (_ExecutionInfo)state;
				
				// Handle error detected
				Log.Write(typeof(Service), LogType.Error, "Error detected", $"Service: {info.Service}", "Error: "+(e is ServiceException && e.InnerException!=null? e.InnerException: e).Message, (e is ServiceException && e.InnerException!=null? e.InnerException: e).StackTrace);

				// Error notification
				info.ExecutionState.NotifyFailure(e is ServiceException? (ServiceException)e : new ServiceException("error detected during service execution", e));
			}
			finally
			{
				// Runs on success and on failure alike, so the entry for this identifier is always
				// removed, either now or after the caching time.
				_ExecutionInfo info = (_ExecutionInfo)state;

				// Updtate total execution time
				lock(info.Service) info.Service.TotalExecutionTime += DateTime.UtcNow - now;
								
				// Determine how long a spectific response should be cached
				int waitingTime = info.Service._Handler.DetermineResponseCachingTime(info.Request, info.ExecutionState.Response);

				// Cache respone if it is available and result is valid
				if (info.ExecutionState.IsSucceed && waitingTime > 0)
				{
					// Remove request from managed memory and caching in an appointed time
					if (info.Synchronized)
						Parallel.Start(delegate(){
							// Keeping the entry for waitingTime milliseconds is what serves the
							// cached response; later callers with the same identifier find a
							// completed state and return its result without running the handler.
							Thread.CurrentThread.Join(waitingTime);		// Waste current thread
							// Only after this removal does the next request with the same
							// identifier run the handler again.
							lock(info.Service._ManagedExecutionStates) info.Service._ManagedExecutionStates.Remove(info.RequestDistinctIdenfitifer);
						});	// What a waste
					else
					{
						// In the background path this holds the pool thread for the whole caching
						// time; the state is already complete, so callbacks and waiters are not
						// delayed.
						Thread.CurrentThread.Join(waitingTime);		// Waste current thread
						lock(info.Service._ManagedExecutionStates) info.Service._ManagedExecutionStates.Remove(info.RequestDistinctIdenfitifer);
					}
				}
				// Remove request from managed memory & caching now
				else
					lock(info.Service._ManagedExecutionStates) info.Service._ManagedExecutionStates.Remove(info.RequestDistinctIdenfitifer);
			}
		}

		#endregion

		#region For information

		/// <summary>
		/// Retrieve textual information about this service
		/// </summary>
		public override string ToString()
		{
			return $"#{ID} {Name} of type {HandlerType.GetFriendlyName()}";
		}

		/// <summary>
		/// Determine this instance is a kind of <typeparamref name="T"/> or not
		/// </summary>
		/// <typeparam name="T"><see cref="IServiceHandler"/>-derived type</typeparam>
		public bool Is<T>()
		{
			return _Handler is T;
		}

		/// <summary>
		/// Determine this instance is a kind of type <typeparamref name="T"/> or not
		/// </summary>
		/// <param name="T"><see cref="IServiceHandler"/>-derived type</param>
		public bool Is(Type T)
		{
			return
				_Handler.GetType() == T ||
				_Handler.GetType().IsSubclassOf(T) ||
				_Handler.GetType().GetInterface(T.Name) == T;
		}

		/// <summary>
		/// Retrieve <see cref="IServiceHandler"/>-derived instance
		/// </summary>
		/// <typeparam name="T"><see cref="IServiceHandler"/>-derived type</typeparam>
		public T As<T>()
		{
			return (T)(object)_Handler;
		}

		/// <summary>
		/// Retrieve type of the handler performing this service
		/// </summary>
		public Type HandlerType
		{
			get{ return _Handler.GetType(); }
		}

		/// <summary>
		/// Retrieve type of the data to be proceeded by the handker
		/// </summary>
		public Type DataType
		{
			get{ return _Handler.DataType; }
		}

		/// <summary>
		/// Retrieve type of the data to be returned from the handler
		/// </summary>
		public Type ReturnType
		{
			get{ return _Handler.ReturnType; }
		}

		/// <summary>
		/// Retrieve name of the service
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Retrieve identifier of the service
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// Retrieve alternative names of this service
		/// </summary>
		public string[] AlternativeNames
		{
			get{ return Services.GetAlternativeNames(Name); }
		}

		/// <summary>
		/// Total time (tick) to perform this service
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] public TimeSpan TotalExecutionTime { get; private set; } = new TimeSpan();

		/// <summary>
		/// Average time (tick) to perfom this service
		/// </summary>
		public TimeSpan AverageExecutionTime
		{
			// Integer division of ticks; zero executions yield zero rather than a divide-by-zero.
			// Example: 1,000,000 ticks over 3 runs gives 333,333 ticks.
			get{ return new TimeSpan(ExecutionCount>0? TotalExecutionTime.Ticks/ExecutionCount: 0); }
		}

		#endregion

		#region For Synchronous

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <param name="request">Request to proceed</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <exception cref="Exception">Any other error detected</exception>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo, out IServiceRequestInfo)"/>
		public object Process(IServiceRequestInfo request, out IServiceRequestInfo proceed)
		{
			// InvocationCount counts every call, including those served by an already running or
			// cached execution.
			lock(this) InvocationCount++;	// Add total number of invocation

			ServiceExecutionState state = null;
			// Stays 0 if ComputeIdentifier throws; that path uses a standalone failed state and
			// never touches the shared dictionary.
			int identifier = 0;
			
			try
			{
				identifier = _Handler.ComputeIdentifier(request);
			}
			catch(Exception e)
			{
				// Handle error detected
				Log.Write(typeof(Service), LogType.Error, "Error detected", $"Service: {this}", "Error: "+(e is ServiceException && e.InnerException!=null? e.InnerException: e).Message, (e is ServiceException && e.InnerException!=null? e.InnerException: e).StackTrace);

				// Not added to the dictionary, so this failure is reported only to this caller and
				// is never cached.
				state = new ServiceExecutionState(request);
				state.NotifyFailure(e is ServiceException? (ServiceException)e: new NotProcessedServiceException("Error detected while computing request identifier", e));
			}
			finally
			{
				if (state == null)
				{
					bool onAir;
					lock(_ManagedExecutionStates)
					{
						// Check and insert under one lock so exactly one caller per identifier
						// becomes the one that executes; all others share its state.
						onAir = !_ManagedExecutionStates.ContainsKey(identifier);
						if (onAir) _ManagedExecutionStates[identifier] = new ServiceExecutionState(request);
						state = _ManagedExecutionStates[identifier];
					}

					// Queue the task to work if the operation is firstly requested
					if (onAir) _ExecuteTask(new _ExecutionInfo(){Service = this, Request = request, ExecutionState = state, RequestDistinctIdenfitifer = identifier, Synchronized = true});	// Dig deep for the data is the first time being requested
				}
			}

			// Wait for result
			while (!state.IsCompleted) Thread.CurrentThread.Join(Workers.TaskSleepInterval);	// Blocked current thread and wait for?

			// The request returned is the one that started the shared execution, which can be a
			// different object from the caller's own request.
			proceed = (IServiceRequestInfo)state.Request;

			// The same exception instance is rethrown to every caller that shared the execution.
			if (state.Exception!=null) throw state.Exception;
			else return state.Response;
		}

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <param name="request">Request to proceed</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <exception cref="Exception">Any other error saw</exception>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo, out IServiceRequestInfo)"/>
		public object Process(IServiceRequestInfo request) { IServiceRequestInfo _; return Process(request, out _); }

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <typeparam name="T">Expected return type</typeparam>
		/// <param name="request">Request to proceed</param>
		/// <param name="proceed">Request is proceeded</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data or the response is not match the expected return type</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <exception cref="Exception">Any other error detected</exception>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process(IServiceRequestInfo, out IServiceRequestInfo)"/>
		public T Process<T>(IServiceRequestInfo request, out IServiceRequestInfo proceed){
			try{
				// A null response cast to a value type also throws InvalidCastException (really
				// NullReferenceException on unbox) and ends here only if it is
				// InvalidCastException.
				return (T)Process(request, out proceed);
			}
			catch(InvalidCastException e){
				// Log the error to investigate later
				Log.Write(typeof(Service), LogType.Error, "Error detected", $"Service: {this}", "Error: "+e.Message, e.StackTrace);

				// Mismatched response types become a ServiceException, which Services.Process
				// turns into its onFailure value.
				throw new InvalidServiceDataException(ServiceDataTypes.Response, "Service response does not match expectation", e);
			}
		}

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <typeparam name="T">Expected return type</typeparam>
		/// <param name="request">Request to proceed</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data or the response is not match the expected return type</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <exception cref="Exception">Any other error detected</exception>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process(IServiceRequestInfo, out IServiceRequestInfo)"/>
		public T Process<T>(IServiceRequestInfo request) { IServiceRequestInfo _; return Process<T>(request, out _); }

		#endregion

		#region For Asynchronous

		/// <summary>
		/// Proceed an operation <b>asynchronosly</b>
		/// </summary>
		/// <param name="request">Request to proceed</param>
		/// <param name="callback">Operation callback</param>
		/// <param name="state">Oject carried by user to be passed to the callback</param>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.ProcessAsync{T}(IServiceRequestInfo, AsyncOperationCallback{T}, object, T)"/>
		public ServiceExecutionState ProcessAsync(IServiceRequestInfo request, AsyncOperationCallback callback = null, object state = null)
		{
			lock(this) InvocationCount++;	// Add total number of invocation

			// Same joining logic as Process, but the executing caller returns at once and the
			// handler runs on the pool.
			ServiceExecutionState exeState = null;
			int identifier = 0;
			
			try
			{
				identifier = _Handler.ComputeIdentifier(request);
			}
			catch(Exception e)
			{
				// Handle error detected
				Log.Write(typeof(Service), LogType.Error, "Error detected", $"Service: {this}", "Error: "+(e is ServiceException && e.InnerException!=null? e.InnerException: e).Message, (e is ServiceException && e.InnerException!=null? e.InnerException: e).StackTrace);

				// Registration a failure state
				exeState = new ServiceExecutionState(request);
				// The state is already failed before any callback is attached below.
				exeState.NotifyFailure(e is ServiceException? (ServiceException)e: new NotProcessedServiceException("Error detected while computing request identifier", e));
			}
			finally
			{
				if (exeState == null)
				{
					bool onAir;
					lock(_ManagedExecutionStates)
					{
						// Check and insert under one lock so only one background task is queued
						// per identifier.
						onAir = !_ManagedExecutionStates.ContainsKey(identifier);
						if (onAir) _ManagedExecutionStates[identifier] = new ServiceExecutionState(request);
						exeState = _ManagedExecutionStates[identifier];
					}

					// Queue the task to work if the operation is firstly requested
					if (onAir) Parallel.Queue(new Task(_ExecuteTask), new _ExecutionInfo(){Service = this, ExecutionState = exeState, Request = request, RequestDistinctIdenfitifer = identifier, Synchronized = false});	// Dig deep for the data is the first time being requested
				}

				// Register the callback onto the execution state
				if (callback!=null) exeState.RegisterCallback(callback, state);
			}

			// Callers that joined an existing execution receive the same state object as the first
			// caller.
			return exeState;
		}

		/// <summary>
		/// Proceed an operation <b>asynchronosly</b>
		/// </summary>
		/// <typeparam name="T">The type of the result</typeparam>
		/// <param name="request">Request to proceed</param>
		/// <param name="callback">Operation callback</param>
		/// <param name="state">Oject carried by user to be passed to the callback</param>
		/// <param name="onFailure">The value</param>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.ProcessAsync(IServiceRequestInfo, AsyncOperationCallback, Object)"/>
		public ServiceExecutionState ProcessAsync<T>(IServiceRequestInfo request, AsyncOperationCallback<T> callback = null, object state = null, T onFailure = default(T))
		{
			// Typed variant; onFailure is handed to the callback registration as the value used
			// when the state fails.
			lock(this) InvocationCount++;	// Add total number of invocation

			ServiceExecutionState exeState = null;
			int identifier = 0;
			
			try
			{
				identifier = _Handler.ComputeIdentifier(request);
			}
			catch(Exception e)
			{
				// Handle error detected
				Log.Write(typeof(Service), LogType.Error, "Error detected", $"Service: {this}", "Error: "+(e is ServiceException && e.InnerException!=null? e.InnerException: e).Message, (e is ServiceException && e.InnerException!=null? e.InnerException: e).StackTrace);

				// Registration a failure state
				exeState = new ServiceExecutionState(request);
				// Same failed-state path as the untyped overload; nothing is stored in the shared
				// dictionary.
				exeState.NotifyFailure(e is ServiceException? (ServiceException)e: new NotProcessedServiceException("Error detected while computing request identifier", e));
			}
			finally
			{
				if (exeState == null)
				{
					bool onAir;
					lock(_ManagedExecutionStates)
					{
						// Same single-executor rule per identifier as the other entry points.
						onAir = !_ManagedExecutionStates.ContainsKey(identifier);
						if (onAir) _ManagedExecutionStates[identifier] = new ServiceExecutionState(request);
						exeState = _ManagedExecutionStates[identifier];
					}

					// Queue the task to work if the operation is firstly requested
					if (onAir) Parallel.Queue(new Task(_ExecuteTask), new _ExecutionInfo(){Service = this, ExecutionState = exeState, Request = request, RequestDistinctIdenfitifer = identifier, Synchronized = false});	// Dig deep for the data is the first time being requested
				}

				// Register the callback onto the execution state
				if (callback!=null) exeState.RegisterCallback(callback, state, onFailure);
			}

			// Same shared state object for every caller with this identifier.
			return exeState;
		}
		
		#endregion
	}

	/// <summary>
	/// Execution state of a <see cref="Service"/>
	/// </summary>
	public class ServiceExecutionState : AsyncOperationState
	{
		/// <summary>
		/// Retrieve the request releated to this execution state
		/// </summary>
		public IServiceRequestInfo Request { get; private set; }

		#region Initialization

		/// <summary>
		/// Only this assembly creates states, so outside code cannot forge or complete one.
		/// </summary>
		internal ServiceExecutionState(IServiceRequestInfo request){ this.Request = request; }

		#endregion

		#region Synchronous operation
		/// <summary>
		/// These hide the base members with internal wrappers so Service can drive the state while
		/// outside code cannot.
		/// </summary>
		internal new void NotifyStart(){ base.NotifyStart(); }
		internal new void NotifyFailure(Exception e){ base.NotifyFailure(e); }
		internal new void NotifySuccess(object response){ base.NotifySuccess(response); }

		#endregion
	}
}
