using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

using Shark.Components;
using Shark.IO;
using Shark.Utilities;

namespace Shark.Net
{
    /// <summary>
    /// Provides a set of static methods to simplify your client-code.
    /// </summary>
    public class Communicator
    {
        /// <summary>
        /// Indicates whether DNS is used to resolve local addresses.
        /// </summary>
        private static Boolean _UseDnsToResolveLocalAddresses = true;

        /// <summary>
        /// Indicates whether network interfaces are used to resolve local addresses.
        /// </summary>
        private static Boolean _UseNetworkInterfaceToResolveLocalAddresses = true;

        /// <summary>
        /// Contains the mapping between remote host names and its IP's.
        /// </summary>
        private static Dictionary<String, IPAddress> _NameToIPCache = new Dictionary<String, IPAddress>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Contains the collection of addresses that is local.
        /// </summary>
        private static HashSet<String> _LocalAddressCache = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Contains the current collection of local addresses.
        /// The result is determined by network interfaces or
        /// local host DNS.
        /// </summary>
        public static IPAddress[] LocalAddresses
        {
            // Each read queries DNS and the network interfaces again and builds a new array, so
            // callers that loop should keep the result.
            get
            {
                // May hold the same address twice when DNS and a network interface both report it.
                List<IPAddress> results = new List<IPAddress>();

                // We always use DNS from started serverting system firstly.
                // Otherwise, if the serverting system is offline or
                // using localhost only, DNS is unavailable and
                // DNS can throws exception that is always slower.
                if (_UseDnsToResolveLocalAddresses)
                {
                    // After the first SocketException the DNS step is switched off for the rest of
                    // the process and never retried.
                    try
                    {
                        results.AddRange(Dns.GetHostAddresses(Dns.GetHostName()));
                    }
                    catch (SocketException)
                    {
                        // No able to gets DNS addresses?!
                        //   Maybe there is no IPv4 interface!?
                        _UseDnsToResolveLocalAddresses = false;
                    }
                }

                // NetworkInterfaces are available only from
                // started windows system.
                // Highly close to the handware if we compare
                // to the DNS.
                // It can returns the offline interface(s).
                if (_UseNetworkInterfaceToResolveLocalAddresses)
                {
                    // Any NetworkInformationException or EntryPointNotFoundException switches this
                    // step off for the rest of the process.
                    try
                    {
                        foreach (NetworkInterface i in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            // Only wireless and Ethernet interfaces count, so loopback, tunnel and
                            // other adapter types add nothing here.
                            if (i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                                i.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                            {
                                foreach (UnicastIPAddressInformation ip in i.GetIPProperties().UnicastAddresses)
                                {
                                    // Only IPv4 addresses come from the interfaces, while the DNS
                                    // step above can also add IPv6 ones.
                                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        results.Add(ip.Address);
                                    }
                                }
                            }
                        }
                    }
                    catch (NetworkInformationException)
                    {
                        // No able to gets the IPv4 interfaces?!
                        //   Maybe there is no wireless or ethernet interface at all!?
                        _UseNetworkInterfaceToResolveLocalAddresses = false;
                    }
                    catch (EntryPointNotFoundException)
                    {
                        // it throwns on WindowsXP
                        _UseNetworkInterfaceToResolveLocalAddresses = false;
                    }
                }
                // Fall back to the loopback interface if nothing was found.
                return results.Count == 0 ? new IPAddress[] { IPAddress.Loopback } : results.ToArray();
            }
        }

        /// <summary>
        /// Contains the connection factories associated with server ports.
        /// </summary>
        internal static Dictionary<Int32, Func<Connection>> _ConnectionCreators { get; private set; } = new Dictionary<Int32, Func<Connection>>();

        /// <summary>
        /// Contains the server ports which has running servers.
        /// </summary>
        internal static HashSet<Int32> _RunningServers { get; private set; } = new HashSet<Int32>();

        /// <summary>
        /// Attempts to establish connection to specified server.
        /// </summary>
        /// <param name="host">The server host address to connect.</param>
        /// <param name="connection">The connection created or <see cref="null"/> if <see cref="false"/> is returned.</param>
        /// <returns>A flag indicating whether the operation was succeed.</returns>
        public static Boolean TryEstablishConnection(IPEndPoint host, out Connection connection)
        {
            // A null endpoint fails without touching the factory table or writing a log entry.
            if (host == null)
            {
                connection = null;
                return false;
            }

            // The lock covers only the lookup and the factory call; opening the connection happens
            // after the lock is released.
            lock (_ConnectionCreators)
            {
                // The port alone picks the connection type, so every host reached on one port must
                // use the same transport.
                if (!_ConnectionCreators.ContainsKey(host.Port))
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Could not identify connection type associated with port " + host.Port);
                    }

                    connection = null;
                    return false;
                }

                // The factory result is used without a null check, so a factory must never return
                // null.
                connection = _ConnectionCreators[host.Port]();
            }
            // On a failed open the caller still receives the created connection together with
            // false, not null as the remarks say.
            return connection.Open(host);
        }

        /// <summary>
        /// Attempts to establish connection to specified server.
        /// Paramets can be host can be either IP address or host/domain name.
        /// </summary>
        /// <param name="host">The server host address to connect.</param>
        /// <param name="port">The port on server side.</param>
        /// <param name="connection">The connection created or <see cref="null"/> if <see cref="false"/> is returned.</param>
        /// <returns>A flag indicating whether the operation was succeed.</returns>
        public static Boolean TryEstablishConnection(String host, Int32 port, out Connection connection)
        {
            // Any exception, including a null or unresolvable host, ends as false with a null
            // connection.
            try
            {
                // The cache keeps one address per host name, compared without regard to case.
                IPAddress[] addresses = null;
                lock (_NameToIPCache)
                {
                    // Get buffered value
                    if (_NameToIPCache.ContainsKey(host))
                    {
                        // The cached address is copied out under the lock so the connection
                        // attempt runs without holding it.
                        addresses = new IPAddress[] { _NameToIPCache[host] };
                    }
                }

                // Iterate over buffered values first, to
                // speed up the connection procedure
                if (addresses != null && TryEstablishConnection(new IPEndPoint(addresses[0], port), out connection))
                {
                    // If the cached address fails, the code falls through to a fresh DNS lookup,
                    // and that lookup may try the same address again.
                    return true;
                }

                // Othrewise, check a new domain name and
                // attempt to find the previous (right) IP
                // or find the new one the same way.
                addresses = Dns.GetHostAddresses(host);
                // Addresses are tried in DNS order, and the first one that connects is stored as
                // the new cached address for this name.
                foreach (IPAddress ip in addresses)
                {
                    if (TryEstablishConnection(new IPEndPoint(ip, port), out connection))
                    {
                        lock (_NameToIPCache)
                        {
                            // Only successful addresses are cached; a failing address is replaced
                            // only when another address later connects.
                            _NameToIPCache[host] = ip;
                        }
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // There was no DNS or something was bad detected.
                // Therefore, that host name is just unreachable.
            }
            connection = null;
            return false;
        }

        /// <summary>
        /// Checks whether the specified IP is the same as
        /// one of local address.
        /// </summary>
        /// <param name="host">The IP to check.</param>
        /// <returns>A flag indicating whether the specified IP is local.</returns>
        public static Boolean IsLocalAddress(IPAddress host)
        {
            if (host == null)
            {
                return false;
            }

            if (IPAddress.IsLoopback(host))
            {
                return true;
            }

            // The text form of the address is passed on, so both overloads share one cache of
            // strings.
            return IsLocalAddress(host.ToString());
        }

        /// <summary>
        /// Checks whether the specified host name is the same as
        /// one of local address.
        /// </summary>
        /// <param name="host">The host name to check.</param>
        /// <returns>A flag indicating whether the specified host name is local.</returns>
        public static Boolean IsLocalAddress(String host)
        {
            // Only positive answers are cached, so a host that is not local is resolved through
            // DNS on every call.
            if (host == null)
            {
                return false;
            }

            // A cache hit skips DNS entirely, and an entry is never removed even if the local
            // addresses change later.
            lock (_LocalAddressCache)
            {
                if (_LocalAddressCache.Contains(host))
                {
                    return true;
                }
            }


            // Should be in this order.
            // The host address can be localhost
            // and NetworkInterface GetAllNetworkInterfaces()
            // does not return it. Also the LocalAddresses can contains
            // a few interfaces. For than reason we will resolve
            // local address firstly and then what we are trying to connect.

            // Lets try resolve all local IPv4 addresses
            IPAddress[] remote = Dns.GetHostAddresses(host);
            // DNS for the host runs before the local list is built, so a DNS failure throws here
            // before the local list is read.
            IPAddress[] locals = LocalAddresses;

            foreach (IPAddress remoteAddress in remote)
            {
                // Addresses are compared as text, so IPv6 forms must match the local list's form
                // exactly.
                String remoteRepresentation = remoteAddress.ToString();

                // The localhost always has loopback address.
                if (IPAddress.Loopback.ToString() == remoteRepresentation)
                {
                    lock (_LocalAddressCache)
                    {
                        _LocalAddressCache.Add(host);
                    }
                    return true;
                }

                // Linear scan over a few local addresses; the list comes from the LocalAddresses
                // property read above.
                for (Int32 localIndex = 0; localIndex < locals.Length; ++localIndex)
                {
                    if (locals[localIndex].ToString() == remoteRepresentation)
                    {
                        lock (_LocalAddressCache)
                        {
                            _LocalAddressCache.Add(host);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks whether the server specified by specific host
        /// is hosted in current framework.
        /// </summary>
        /// <param name="host">The remote host to checks whether a server of the remote host is hosted in current framework.</param>
        /// <returns>A value indicating whether the server of the remote host is running locally.</returns>
        public static Boolean IsLocalServer(IPEndPoint host)
        {
            if (host == null)
            {
                return false;
            }

            // The address is checked before the port, so a remote host never consults the running
            // server set.
            if (!IsLocalAddress(host.Address))
            {
                return false;
            }

            lock (_RunningServers)
            {
                // A local address alone is not enough; a server must also be registered on that
                // port in this process.
                return _RunningServers.Contains(host.Port);
            }
        }


        /// <summary>
        /// A null connection is passed on when the target is a local running server, and that makes
        /// the request run in process.
        /// </summary>
        public static ServiceRequestState RequestAsync<T>(IPEndPoint host, String service, Object data, out Connection connection, ServiceRequestCallack<T> callback = null, Object state = null, T onFailure = default(T))
        {
            // Assigned first so that every early return leaves the out parameter null.
            connection = null;

            if (host == null)
            {
                if (Framework.LogEnabled)
                {
                    Log<Communicator>.Error("Target is invalid");
                }

                // Failures are reported through a completed state object instead of an exception,
                // so callers always get a state back.
                ServiceRequestState invalidHost = new ServiceRequestState(typeof(T));
                // The callback is registered before the failure is signalled, so it fires with
                // onFailure.
                if (callback != null)
                {
                    invalidHost.RegisterCallback(callback, state, onFailure);
                }
                invalidHost.NotifyFailure(RequestResult.NotConnected);
                return invalidHost;
            }

            if (String.IsNullOrEmpty(service))
            {
                if (Framework.LogEnabled)
                {
                    Log<Communicator>.Error("Service name is invalid");
                }

                ServiceRequestState invalidService = new ServiceRequestState(typeof(T));
                if (callback != null)
                {
                    invalidService.RegisterCallback(callback, state, onFailure);
                }
                invalidService.NotifyFailure(RequestResult.UnrecognizedService);
                return invalidService;
            }

            // Only remote targets need a connection; local ones are handed on with a null
            // connection.
            if (!IsLocalServer(host))
            {
                lock (_ConnectionCreators)
                {
                    if (!_ConnectionCreators.ContainsKey(host.Port))
                    {
                        if (Framework.LogEnabled)
                        {
                            Log<Communicator>.Error("Could not identify connection type associated with port " + host.Port);
                        }

                        ServiceRequestState unrecognizedPort = new ServiceRequestState(typeof(T));
                        if (callback != null)
                        {
                            unrecognizedPort.RegisterCallback(callback, state, onFailure);
                        }
                        unrecognizedPort.NotifyFailure(RequestResult.NotConnected);
                        return unrecognizedPort;
                    }
                    else
                    {
                        // The connection is returned through the out parameter, and closing it is
                        // left to the caller.
                        connection = _ConnectionCreators[host.Port]();
                    }
                }
                // The result of Open is ignored, so a failed open still sends the request on this
                // connection.
                connection.Open(host);
            }
            return RequestAsync<T>(connection, service, data, callback, state, onFailure);
        }

        public static ServiceRequestState RequestAsync<T>(String host, Int32 port, String service, Object data, out Connection connection, ServiceRequestCallack<T> callback = null, Object state = null, T onFailure = default(T))
        {
            IPAddress address;
            // Only literal IP addresses are accepted here; host names fail as NotConnected without
            // any DNS lookup.
            if (String.IsNullOrEmpty(host) || !IPAddress.TryParse(host, out address))
            {
                ServiceRequestState invalidHost = new ServiceRequestState(typeof(T));
                if (callback != null)
                {
                    invalidHost.RegisterCallback(callback, state, onFailure);
                }
                invalidHost.NotifyFailure(RequestResult.NotConnected);

                connection = null;
                return invalidHost;
            }
            // The port is passed unchecked; IPEndPoint rejects values outside its allowed range by
            // throwing.
            return RequestAsync<T>(new IPEndPoint(address, port), service, data, out connection, callback, state, onFailure);
        }

        public static ServiceRequestState RequestAsync<T>(Connection connection, String service, object data, ServiceRequestCallack<T> callback = null, Object state = null, T onFailure = default(T))
        {
            if (String.IsNullOrEmpty(service))
            {
                ServiceRequestState invalidService = new ServiceRequestState(typeof(T));
                if (callback != null)
                {
                    invalidService.RegisterCallback(callback, state, onFailure);
                }

                if (Framework.LogEnabled)
                {
                    Log<Communicator>.Error("Service name is invalid");
                }
                invalidService.NotifyFailure(RequestResult.UnrecognizedService);
                return invalidService;
            }

            // A null connection means in-process handling against the service registry.
            if (connection == null)
            {
                ServiceRequestState invalidConnection = new ServiceRequestState(typeof(T));
                if (callback != null)
                {
                    invalidConnection.RegisterCallback(callback, state, onFailure);
                }

                // The name is normalized first, and exactly one matching network handler is
                // required; zero or several count as unrecognized.
                String name = Services.GetOriginalName(service);
                Service[] services = Services.Get(name);

                if (services.Length != 1 || !services[0].Is<INetworkServiceHandler>())
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Unrecognized service",
                            "Target: self",
                            "Service: " + service);
                    }
                    invalidConnection.NotifyFailure(RequestResult.UnrecognizedService);
                    return invalidConnection;
                }

                // Null data is allowed only when the handler's data type is a reference type or Nullable of something;
                // otherwise the data must be an instance of that type (or of its underlying type when Nullable).
                if (data == null && services[0].DataType.IsValueType && Nullable.GetUnderlyingType(services[0].DataType) == null ||
                    data != null && !(Nullable.GetUnderlyingType(services[0].DataType) ?? services[0].DataType).IsInstanceOfType(data))
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Invalid request data",
                            "Target: self",
                            "Service: " + service,
                            "Handler: " + services[0].HandlerType,
                            "Required: " + services[0].DataType,
                            "Provided: " + (data == null ? "null" : data.GetType().ToString()));
                    }
                    invalidConnection.NotifyFailure(RequestResult.MalformedRequestData);
                    return invalidConnection;
                }

                // Connection and the two other object arguments are null because no network
                // context exists for a local request.
                try
                {
                    // process request locally
                    IServiceRequestInfo request = (IServiceRequestInfo)typeof(NetworkServiceRequestInfo<>)
                        .MakeGenericType(services[0].DataType)
                        .GetConstructor(new Type[] { typeof(Connection), typeof(Object), typeof(Object), services[0].DataType })
                        .Invoke(new Object[] { null, null, null, data });

                    IServiceRequestInfo context = null;
                    // Runs synchronously on the caller's thread, so the returned state is already
                    // complete.
                    Object answer = services[0].Process(request, out context);

                    try
                    {
                        // A direct cast is tried first; when it fails, the answer is serialized
                        // and read back as T.
                        T object_answer = (T)answer;
                        invalidConnection.NotifySuccess(RequestResult.OK, object_answer);
                    }
                    catch (InvalidCastException exception)
                    {
                        try
                        {
                            using (DataStream bufferStream = new DataStream())
                            {
                                Shark.Runtime.Serialization.Serializer.Default.Serialize(bufferStream, answer);
                                // The stream is rewound so deserialization starts at the first
                                // byte that was written.
                                bufferStream.Seek(0, System.IO.SeekOrigin.Begin);

                                T deserializedAnswer = (T)(object)Shark.Runtime.Serialization.Serializer.Default.Deserialize(bufferStream, typeof(T));
                                invalidConnection.NotifySuccess(RequestResult.OK, deserializedAnswer);
                            }
                        }
                        catch (System.Runtime.Serialization.SerializationException)
                        {
                            // The original cast exception is reported, not the serialization
                            // error.
                            invalidConnection.NotifyFailure(RequestResult.MalformedResponseData, exception);
                        }
                    }
                }
                catch (InvalidServiceDataException exception)
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Invalid " + (exception.DataType == ServiceDataTypes.Request ? "request" : "response") + " data",
                            "Target: self",
                            "Service: " + service,
                            "Handler: " + services[0].HandlerType,
                            "Require: " + (exception.DataType == ServiceDataTypes.Request ? services[0].DataType : services[0].ReturnType),
                            "Provided: " + (exception.DataType == ServiceDataTypes.Request ? (data == null ? "null" : data.GetType().ToString()) : typeof(T).ToString()));
                    }
                    invalidConnection.NotifyFailure(exception.DataType == ServiceDataTypes.Request ? RequestResult.MalformedRequestData : RequestResult.MalformedResponseData, exception);
                }
                catch (NotProcessedServiceException exception)
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Service refused to process",
                            "Target: self",
                            "Service: " + service,
                            "Handler: " + services[0].HandlerType,
                            "Reason: " + exception.Message);
                    }
                    invalidConnection.NotifyFailure(RequestResult.NotProceed, exception);
                }
                catch (ServiceException exception)
                {
                    if (Framework.LogEnabled)
                    {
                        Log<Communicator>.Error("Error detected while service processing requested data",
                            "Target: self",
                            "Service: " + service,
                            "Handler: " + services[0].HandlerType,
                            "Error: " + exception.InnerException.Message,
                            exception.InnerException.StackTrace);
                    }
                    invalidConnection.NotifyFailure(RequestResult.ProcessingError, exception);
                }

                // This one state object is returned for every local outcome, whether it succeeded
                // or failed.
                return invalidConnection;
            }
            // Remote path: the connection sends the request and finishes the state later.
            return connection.RequestAsync(service, data, callback, state, onFailure);
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="response">The response produced by service or default value if the request is failed.</param>
        /// <param name="connection">The connection associated with request or <see cref="T:null"/> if a local request is handled.</param>
        /// <returns>The status of request.</returns>
        public static RequestResult Request<T>(IPEndPoint host, String service, Object data, out T response, out Connection connection)
        {
            // Blocks the calling thread, polling every Workers.TaskSleepInterval until the request
            // completes.
            ServiceRequestState state = RequestAsync<T>(host, service, data, out connection);
            while (!state.IsCompleted)
            {
                // Join on the current thread never returns early, so this is a timed sleep between
                // polls.
                Thread.CurrentThread.Join(Workers.TaskSleepInterval);
            }
            T answer;
            if (!state.IsSucceed)
            {
                answer = default(T);
            }
            else
            {
                // A response that cannot be cast to T throws InvalidCastException here, not a
                // failure result.
                answer = (T)state.Response;
            }
            response = answer;
            return state.Result;
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="response">The response produced by service or default value if the request is failed.</param>
        /// <returns>The status of request.</returns>
        public static RequestResult Request<T>(IPEndPoint host, String service, Object data, out T response)
        {
            // The connection this overload opens is always closed on return, even when an
            // exception is thrown.
            Connection connection = null;
            try
            {
                return Request<T>(host, service, data, out response, out connection);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host name of server to request.</param>
        /// <param name="port">The port the specified server hosted.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="response">The response produced by service or default value if the request is failed.</param>
        /// <param name="connection">The connection associated with request or <see cref="T:null"/> if a local request is handled.</param>
        /// <returns>The status of request.</returns>
        public static RequestResult Request<T>(String host, Int32 port, String service, Object data, out T response, out Connection connection)
        {
            // Host names go through DNS here, unlike RequestAsync with a string host, which
            // accepts only IP literals.
            if (Communicator.TryEstablishConnection(host, port, out connection))
            {
                // This path never checks for a local server, so requests to this machine also
                // travel over the network.
                return Request<T>(connection, service, data, out response);
            }
            response = default(T);
            // Overwrites whatever connection a failed attempt produced, so the caller cannot close
            // it.
            connection = null;
            return RequestResult.NotConnected;
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host name of server to request.</param>
        /// <param name="port">The port the specified server hosted.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="response">The response produced by service or default value if the request is failed.</param>        
        /// <returns>The status of request.</returns>
        public static RequestResult Request<T>(String host, Int32 port, String service, Object data, out T response)
        {
            Connection connection = null;
            try
            {
                // A connection left by a failed attempt is still closed by the finally block
                // below.
                if (Communicator.TryEstablishConnection(host, port, out connection))
                {
                    return Request<T>(connection, service, data, out response);
                }
                response = default(T);
                return RequestResult.NotConnected;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="connection">The connection associated with request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="response">The response produced by service or default value if the request is failed.</param>
        public static RequestResult Request<T>(Connection connection, String service, Object data, out T response)
        {
            // No callback is registered; the result is read by polling the state.
            ServiceRequestState state = RequestAsync<T>(connection, service, data);
            while (!state.IsCompleted)
            {
                Thread.CurrentThread.Join(Workers.TaskSleepInterval);
            }

            T answer;
            if (state.IsSucceed)
            {
                answer = (T)state.Response;
            }
            else
            {
                answer = default(T);
            }
            response = answer;
            return state.Result;
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// </summary>
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="connection">The connection associated with request or <see cref="T:null"/> if a local request is handled.</param>
        /// <returns>The response produced by service or <see cref="default(T)"/> if the request is failed.</returns>
        public static T Request<T>(IPEndPoint host, String service, Object data, out Connection connection, T onFailure = default(T))
        {
            T header;
            // Any result other than OK yields onFailure, even when a response was received.
            return Request<T>(host, service, data, out header, out connection) == RequestResult.OK ? header : onFailure;
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// </summary>
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <returns>The response produced by service or default value if the request is failed.</returns>
        public static T Request<T>(IPEndPoint host, String service, Object data, T onFailure = default(T))
        {
            // Closing happens after the response has been read, so the answer is not affected.
            Connection connection = null;
            try
            {
                return Request<T>(host, service, data, out connection, onFailure);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="port">The port the specified server hosted.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>
        /// <param name="connection">The connection associated with request or <see cref="T:null"/> if a local request is handled.</param>        
        /// <returns>The response produced by service or <see cref="default(T)"/> if the request is failed.</returns>
        public static T Request<T>(String host, Int32 port, String service, Object data, out Connection connection, T onFailure = default(T))
        {
            T header;
            return Request<T>(host, port, service, data, out header, out connection) == RequestResult.OK ? header : onFailure;
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="host">The host of server to request.</param>
        /// <param name="port">The port the specified server hosted.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>                
        /// <returns>The response produced by service or default value if the request is failed.</returns>
        public static T Request<T>(String host, Int32 port, String service, Object data, T onFailure = default(T))
        {
            Connection connection = null;
            try
            {
                return Request<T>(host, port, service, data, out connection, onFailure);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Requests the specified services on specified server host.
        /// The operation returns response of request.
        /// </summary>        
        /// <typeparam name="T">The type of response.</typeparam>
        /// <param name="connection">The connection associated with request.</param>
        /// <param name="service">The service the specified server offers.</param>
        /// <param name="data">The request data to pass to service.</param>                
        /// <returns>The response produced by service or default value if the request is failed.</returns>
        public static T Request<T>(Connection connection, String service, Object data, T onFailure = default(T))
        {
            // The connection is left open for the caller to reuse or close.
            T header;
            return Request<T>(connection, service, data, out header) == RequestResult.OK ? header : onFailure;
        }
    }
}
