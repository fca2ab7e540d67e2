using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Shark.Utilities;
using Shark.Components;
using Shark.Runtime;

namespace Shark
{
	/// <summary>
	/// Provide access to services
	/// </summary>
	/// <seealso cref="Service"/>
	public static class Services
	{
		#region For proceeding

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <typeparam name="TData">Data type of service request</typeparam>
		/// <typeparam name="TResult">Return type</typeparam>
		/// <param name="serviceName">Name of the service being performed</param>
		/// <param name="request">Request to proceed</param>
		/// <param name="onFailure">Value is returned if the service cannot be proceeded</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <seealso cref="Service.Process(IServiceRequestInfo, out IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo, out IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo)"/>
		public static TResult Process<TData, TResult>(string serviceName, ServiceRequestInfo<TData> request, TResult onFailure = default(TResult))
		{
			// Lookup uses the exact name and the static TData; alternative names are not resolved
			// here.
			Service service = Services.Get<TData>(serviceName);
			// The return type must equal TResult or derive from it; interface-typed TResult is not
			// matched by IsSubclassOf, so such services return onFailure.
			if (service==null || (service.ReturnType != typeof(TResult) && !service.ReturnType.IsSubclassOf(typeof(TResult)))) return onFailure;

			// Only ServiceException is turned into onFailure; any other exception propagates to
			// the caller.
			try
			{
				IServiceRequestInfo proceed;
				// A mismatched runtime response becomes InvalidServiceDataException, a
				// ServiceException, and so also yields onFailure.
				TResult response = service.Process<TResult>(request, out proceed);
				return response;
			}
			catch(ServiceException){ return onFailure; }
		}

		/// <summary>
		/// Proceed a service request <b>synchronously</b>
		/// </summary>
		/// <typeparam name="TData">Data type of service request</typeparam>
		/// <typeparam name="TResult">Return type</typeparam>
		/// <param name="serviceName">Name of the service being performed</param>
		/// <param name="data">Data to proceed</param>
		/// <param name="onFailure">Value is returned if the service cannot be proceeded</param>
		/// <exception cref="NotProcessedServiceException">A service error did not effect to framework or service state(s)</exception>
		/// <exception cref="InvalidServiceDataException">Bad data</exception>
		/// <exception cref="UnrecognizedServiceDataTypeException">Cannot recognize the data</exception>
		/// <exception cref="SecurityServiceException">An illegal operation will effect to security of workspace, service, user or framework</exception>
		/// <exception cref="ValidationServiceException">Validation operation is failed</exception>
		/// <seealso cref="Service.Process(IServiceRequestInfo, out IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo, out IServiceRequestInfo)"/>
		/// <seealso cref="Service.Process{T}(IServiceRequestInfo)"/>
		public static TResult Process<TData, TResult>(string serviceName, TData data, TResult onFailure = default(TResult)) => Process<TData, TResult>(serviceName, new ServiceRequestInfo<TData>(data), onFailure);

		/// <summary>
		/// Proceed a service request <b>asynchronously</b>
		/// </summary>
		/// <typeparam name="TData">Data type of service request</typeparam>
		/// <typeparam name="TResult">Return type</typeparam>
		/// <param name="serviceName">Name of the service being performed</param>
		/// <param name="request">Request to proceed</param>
		/// <param name="onFailure">Value is returned if the service cannot be proceed</param>
		/// <param name="callback">Callback to invoke when the service is compeleted</param>
		/// <param name="state">Object is passed to the callback</param>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.ProcessAsync(IServiceRequestInfo, AsyncOperationCallback, Object)"/>
		/// <seealso cref="Service.ProcessAsync{T}(IServiceRequestInfo, AsyncOperationCallback{T}, object, T)"/>
		public static ServiceExecutionState ProcessASync<TData,TResult>(string serviceName, ServiceRequestInfo<TData> request, TResult onFailure = default(TResult), AsyncOperationCallback<TResult> callback = null, object state = null)
		{
			// Same exact name and data type lookup as Process; alternative names are not resolved.
			Service service = Services.Get<TData>(serviceName);
			// A missing service or unsuitable return type still gives back a state, so callers
			// always receive one.
			if (service==null || (service.ReturnType != typeof(TResult) && !service.ReturnType.IsSubclassOf(typeof(TResult))))
			{
				// Create an execution state that indicate the operation has been failed
				var exeState = new ServiceExecutionState(request);

				// Register callback to execution state
				if (callback!=null) exeState.RegisterCallback(callback, state, onFailure);

				// Notify for failure
				exeState.NotifyFailure(new ServiceNotFoundException("No matching services"));

				// This state comes from no Service and is never counted or cached.
				return exeState;
			}
			else return service.ProcessAsync<TResult>(request, callback, state, onFailure);
		}

		/// <summary>
		/// Proceed a service request <b>asynchronously</b>
		/// </summary>
		/// <typeparam name="TData">Data type of service request</typeparam>
		/// <typeparam name="TResult">Return type</typeparam>
		/// <param name="serviceName">Name of the service being performed</param>
		/// <param name="data">Data to proceed</param>
		/// <param name="onFailure">Value is returned if the service cannot be proceed</param>
		/// <param name="callback">Callback to invoke when the service is compeleted</param>
		/// <param name="state">Object is passed to the callback</param>
		/// <seealso cref="Service.Process(IServiceRequestInfo)"/>
		/// <seealso cref="Service.ProcessAsync(IServiceRequestInfo, AsyncOperationCallback, Object)"/>
		/// <seealso cref="Service.ProcessAsync{T}(IServiceRequestInfo, AsyncOperationCallback{T}, object, T)"/>
		public static ServiceExecutionState ProcessASync<TData,TResult>(string serviceName, TData data, TResult onFailure = default(TResult), AsyncOperationCallback<TResult> callback = null, object state = null) => ProcessASync<TData,TResult>(serviceName, new ServiceRequestInfo<TData>(data), onFailure, callback, state);

		#endregion

		#region For registration

		/// <summary>
		/// Registration all the services
		/// </summary>
		/// <param name="name">Name of the service</param>
		/// <param name="handler">Type of handler</param>
		/// <returns>
		/// The ID of regisrtation or "0" if error detected
		/// </returns>
		public static int Register(string name, Type handler)
		{
			// Both lookups are locked together, always in the order ID then key, so the two tables
			// stay in step.
			lock(_ID2InfoLookup) lock(_Key2InfoLookup)
			{
				#region Preconditions

				if (handler == null)
				{
					Log.Write(typeof(Services), LogType.Warning, "Invalid registration", "Issue: handler type is null");
					return 0;
				}

				if (String.IsNullOrEmpty(name))
				{
					Log.Write(typeof(Services), LogType.Warning, "Invalid registration", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Issue: service name is null or empty");
					return 0;
				}

				#region Check handler type validity

				// Finds the interface by simple name and then compares types, so an unrelated
				// interface with the same name is rejected.
				if (handler.GetInterface(nameof(IServiceHandler)) != typeof(IServiceHandler))
				{
					Log.Write(typeof(Services), LogType.Warning, "Attempt to register incompatible type", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Issue: The type is not derivered from Shark.Components.ServiceHandler");
					return 0;
				}
				
				// Walks base types until the ServiceHandler<,> generic definition is found; its
				// first argument is the data type that forms the key.
				Type data = handler.BaseType;

				while (data != null && (!data.IsGenericType || data.GetGenericTypeDefinition() != typeof(ServiceHandler<,>)))
					data = data.BaseType;

				if (data == null)
				{
					Log.Write(typeof(Services), LogType.Warning, "Attempt to register incompatible type", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Issue: The type is not derivered from Shark.Components.ServiceHandler");
					return 0;
				}

				// The key is name plus data type, so one name may serve several data types with
				// different handlers.
				_ServiceKey key = new _ServiceKey(name, data.GetGenericArguments()[0]);
				// Re-registering the same handler type for the same key returns the existing ID; a
				// different handler type is a conflict returning 0.
				if (_Key2InfoLookup.ContainsKey(key))
				{
					if (handler != _Key2InfoLookup[key].HandlerType)
					{
						Log.Write(typeof(Services), LogType.Warning, "Confict detected", "Name: "+name, "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Issue: Service name is already allocated.");
						return 0;
					}

					Log.Write(typeof(Services), LogType.Information, "Duplicated registration", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName());
					return _Key2InfoLookup[key].ID;
				}

				#endregion

				#endregion

				#region Registration

				try
				{
					// GetConstructor returns null when there is no public parameterless
					// constructor, so the Invoke throws NullReferenceException, caught below.
					IServiceHandler inst = (IServiceHandler)handler.GetConstructor(new Type[]{}).Invoke(new object[]{});
					// IDs start at 1 and grow by one; an ID is used only when construction
					// succeeds, so failed registrations leave no gaps.
					Service info = new Service(_NextRegistrationID, name, inst);
					_ID2InfoLookup[_NextRegistrationID] = info;
					_Key2InfoLookup[key] = info;

					Log.Write(typeof(Services), LogType.Information, "Service is registered", "ID: "+_NextRegistrationID, "Name: "+name, "Handler: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName());

					// Prepare for the next
					_NextRegistrationID++;

					// Returns the ID just assigned, since the counter was already advanced.
					return _NextRegistrationID-1;
				}
				catch(TargetInvocationException e){
					// TargetInvocationException wraps whatever the handler constructor threw; its
					// Message is the wrapper's, not the inner error.
					Log.Write(typeof(Services), LogType.Warning, "Error detected", "Operation: construct a service handler", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Error: "+e.Message, e.StackTrace);
				}
				catch(NullReferenceException)
				{
					Log.Write(typeof(Services), LogType.Warning, "Attempt to register incompatible type", "Type: "+handler.GetFriendlyName(), "Assembly: "+handler.Assembly.GetFriendlyName(), "Issue: The type does not have public parameterless constructor");
				}

				return 0;

				#endregion

			}
		}

		/// <summary>
		/// Registration a service name alternation
		/// </summary>
		/// <param name="orgName">Original name of the service</param>
		/// <param name="altName">Alternative name of the service</param>
		public static bool RegisterAlternative(string orgName, string altName)
		{
			#region Checking preconditions

			// Original names are not checked against registered services; an alternative can point
			// to a name that has no service.
			if (String.IsNullOrEmpty(orgName))
			{
				Log.Write(typeof(Services), LogType.Warning, "Invalid registration", "Issue: original name of the service is null or empty");
				return false;
			}

			if (String.IsNullOrEmpty(altName))
			{
				Log.Write(typeof(Services), LogType.Warning, "Invalid registration", $"Org name: {orgName}", "Issue: alternative name of the service is null or empty");
				return false;
			}

			#endregion

			// The set for orgName is created before the conflict checks, so a rejected alternative
			// still leaves an empty set behind.
			lock(_Org2AltLookup)
			{
				// Create new alternative name entry for new service if service is first-registered
				if (!_Org2AltLookup.ContainsKey(orgName)) _Org2AltLookup[orgName] = new HashSet<string>();
			}

			// The check and the insert below take the lock separately, so two threads can both
			// pass the check for the same altName; the later write wins.
			lock(_Alt2OrgLookup)
			{
				#region Checking alternative name conflicts

				if (_Alt2OrgLookup.ContainsKey(altName))
				{
					// Registering the same pair twice returns false, like a conflict with another
					// service.
					if (_Alt2OrgLookup[altName] == orgName)
					{
						Log.Write(typeof(Services), LogType.Warning, $"Org name: {orgName}", $"Alt name: {altName}");
						return false;
					}
					else
					{
						Log.Write(typeof(Services), LogType.Warning, "Conflict detected", $"Org name: {orgName}", $"Alt name: {altName}", "Issue: the alternative name is already registered by other service");
						return false;
					}
				}

				#endregion
			}

			lock(_Alt2OrgLookup)
			{
				// Registration the original name
				_Alt2OrgLookup[altName] = orgName; 
			}

			// Locks the per-name set, so adds for different original names do not block each
			// other.
			lock(_Org2AltLookup[orgName])
			{
				// Registration new alternative name belongs to the original name 
				_Org2AltLookup[orgName].Add(altName);
			}

			Log.Write(typeof(Services), LogType.Warning, "Alternative service name is registered", $"Org name: {orgName}", $"Alt name: {altName}");
			return true;
		}

		#endregion

		#region For access

		#region Internal memory

		private static Dictionary<int, Service> _ID2InfoLookup = new Dictionary<int, Service>();
		private static Dictionary<_ServiceKey, Service> _Key2InfoLookup = new Dictionary<_ServiceKey, Service>();

		private static Dictionary<string, HashSet<string>> _Org2AltLookup = new Dictionary<string, HashSet<string>>();
		private static Dictionary<string, string> _Alt2OrgLookup = new Dictionary<string, string>();
		
		/// <summary>
		/// Starts at 1 because 0 is the failure value returned by Register.
		/// </summary>
		private static int _NextRegistrationID = 1;	// Set registration ID to 1 because 0 indicates a failed registration

		#endregion

		/// <summary>
		/// A key to manage services, using service name and data type
		/// </summary>
		private struct _ServiceKey
		{
			public string Name;
			public Type Data;

			public _ServiceKey(string name, Type data)
			{
				this.Name = name;
				this.Data = data;
			}
		}

		/// <summary>
		/// Retrieve a service by its ID
		/// </summary>
		/// <param name="id">ID of service registration</param>
		/// <returns>
		/// Null if the service is not available
		/// </returns>
		public static Service Get(int id)
		{
			lock(_ID2InfoLookup)
			{
				if (_ID2InfoLookup.ContainsKey(id)) return _ID2InfoLookup[id];
				return null;
			}
		}

		/// <summary>
		/// Retrieve a service by its name and argument type
		/// </summary>
		/// <param name="name">Service name</param>
		/// <param name="dataType">Argument type</param>
		/// <returns>
		/// NULL if the service is not available
		/// </returns>
		public static Service Get(string name, Type dataType)
		{
			// Null or empty names return null without touching the table.
			if (String.IsNullOrEmpty(name)) return null;
			
			_ServiceKey key = new _ServiceKey(name, dataType);
			lock(_Key2InfoLookup)
			{
				if (_Key2InfoLookup.ContainsKey(key)) return _Key2InfoLookup[key];
			}
			return null;
		}

		/// <summary>
		/// Retrieve enumration of services by its name
		/// </summary>
		/// <param name="name">Service name</param>
		/// <returns>
		/// Empty list if the service is not available
		/// </returns>
		public static Service[] Get(string name)
		{
			if (String.IsNullOrEmpty(name)) return new Service[]{};

			List<Service> result = new List<Service>();
			lock(_Key2InfoLookup)
			{
				// Linear scan over all keys; returns every data-type variant registered under the
				// exact name.
				foreach (var pair in _Key2InfoLookup) if (pair.Key.Name == name) result.Add(pair.Value);
			}
			return result.ToArray();
		}

		/// <summary>
		/// Retrive a service by its name and argument type
		/// </summary>
		/// <typeparam name="DataType">Argument type of the service</typeparam>
		/// <param name="name">Service name</param>
		/// <returns>
		/// NULL if the service is not available
		/// </returns>
		public static Service Get<DataType>(string name){ return Get(name, typeof(DataType)); }

		/// <summary>
		/// Retrieve enumration of all registered services
		/// </summary>
		public static Service[] All
		{
			get
			{
				// Returns a copy, so callers can enumerate it while services are still being
				// registered.
				lock(_ID2InfoLookup)
				{
					Service[] result = new Service[_ID2InfoLookup.Count];
					_ID2InfoLookup.Values.CopyTo(result, 0);
					return result;
				}
			}
		}

		/// <summary>
		/// Retrieve alternative names of a service
		/// </summary>
		/// <param name="name">Original name of a service</param>
		public static string[] GetAlternativeNames(string name)
		{
			string[] results;
			
			// A copy of the set is returned; an unknown name gives an empty array, never null.
			lock(_Org2AltLookup)
			{
				if (_Org2AltLookup.ContainsKey(name))
				{
					results = new string[_Org2AltLookup[name].Count];
					_Org2AltLookup[name].CopyTo(results);
				}
				else results = new string[]{};
			}

			return results;
		}

		/// <summary>
		/// Retrieve original name of an alternative name
		/// </summary>
		/// <param name="altName">Alternative name of a service</param>
		/// <returns>NULL if alternative name does not associated with any service</returns>
		public static string GetOriginalName(string altName)
		{
			// Null or empty input gives null, but any other name with no alternative entry is
			// returned unchanged.
			if (String.IsNullOrEmpty(altName)) return null;
			lock(_Alt2OrgLookup)
			{
				if (_Alt2OrgLookup.ContainsKey(altName)) return _Alt2OrgLookup[altName];	// The name is alternative name
			}

			return altName;	// The name is required service name
		}

		#endregion
	}
}
