using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;

using Shark;
using Shark.Net;
using Shark.Net.Data;
using Shark.Utilities;

using RMS.Security;
using RMS.Runtime;

namespace RMS.Net
{
    /// <summary>
    /// Defines an collection to accessing, sending and retriving data to RMS Server
    /// </summary>
    /// 
    public sealed class RMSCommunicator
    {
        /// <summary>
        /// Gets or sets servers domain
        /// </summary>
        public static string ServerDomain { get; set; } = "203.0.113.17";

        /// <summary>
        /// Gets server end point
        /// </summary>
        public static System.Net.IPEndPoint ServerEndPoint { get { return _Connection == null ? null : _Connection.RemoteServer; } }


        /// <summary>
        /// Restores session and emergency state from the cache so a restart keeps the login. The
        /// key "session:main" is read through both the string cache and the CredentialType cache.
        /// Subscribing to Framework.Stopped makes shutdown close any open connection.
        /// </summary>
        static RMSCommunicator()
        {
            PrimarySessionID = RMSStateCache<string>.Retrive<RMSCommunicator>("session:main", default(string));
            CredentialType = RMSStateCache<CredentialType>.Retrive<RMSCommunicator>("session:main", default(CredentialType));
            EmergencySessionID = RMSStateCache<string>.Retrive<RMSCommunicator>("session:slave", default(string));
            EmergencyModeActivationToken = RMSStateCache<int>.Retrive<RMSCommunicator>("session:token", 0);
            Framework.Stopped += Framework_Stopped;
        }


        #region Connection management

        /// <summary>
        /// Null until a connection succeeds, and ServerEndPoint returns null in that state.
        /// </summary>
        private static Connection _Connection = null;
        private static object _Locker = new object();

        /// <summary>
        /// These ports are tried in this order once the cached end point fails. The first port that
        /// connects wins, and its end point is cached.
        /// </summary>
        private static int[] _ServerPort = new int[] { 2017, 1805, 2801, 2802, 2803, 2804, 80, 88, 8080 };
        /// <summary>
        /// Counts the KeepAlive scopes that are currently open. While it is above zero, Request
        /// neither reconnects nor closes the connection, so several calls share one connection.
        /// </summary>
        private static int _KeepAliveLevel = 0;

        #endregion

        #region Events
        public static event Action LoggedIn;
        public static event Action LoggedOut;

        public static event Action ConnectionReset;
        public static event Action ConnectionClosed;

        public static event Action EmergencyModeActivated;
        public static event Action EmergencyModeDeactivated;

        #endregion

        #region Connection management
        /// <summary>
        /// Callers already hold _Locker. C# locks are reentrant, so taking it again here does not
        /// block. The method does nothing if a connection already exists.
        /// </summary>
        private static void _EstablishConnection()
        {
            lock (_Locker)
            {
                if (_Connection != null)
                    return;

                // Get server end-point from cache
                string ep = RMSStateCache<string>.Retrive<RMSCommunicator>("server:end-point", default(string));
                if (ep != null)
                {
                    try
                    {
                        if (Framework.LogEnabled)
                            Log<RMSCommunicator>.Information("Getting server information from cache");

                        // The cached value is "address:port", split at the first colon into at
                        // most two parts. Any other shape is skipped and the port scan runs.
                        string[] data = ep.Split(new string[] { ":" }, 2, StringSplitOptions.None);
                        if (data.Length == 2)
                        {
                            // A bad address or port throws FormatException, which is caught below
                            // and also falls through to the port scan. A connection made from the
                            // cache does not rewrite the cache entry.
                            IPEndPoint hostEP = new IPEndPoint(IPAddress.Parse(data[0]), int.Parse(data[1]));
                            if (Communicator.TryEstablishConnection(hostEP, out _Connection))
                            {
                                // Raise event ConnectionReset
                                ConnectionReset?.Invoke();

                                // Add callback
                                RMSCommunicator._Connection.Opened += new EventHandler<ConnectionEventArgs>(_Connection_Opened);
                                RMSCommunicator._Connection.Closed += new EventHandler<ConnectionClosedEventArgs>(_Connection_Closed);

                                if (Framework.LogEnabled)
                                    Log<RMSCommunicator>.Information("Server detected at: " + RMSCommunicator._Connection.RemoteServer);
                            }
                        }
                    }
                    catch (FormatException) { if (Framework.LogEnabled) Log<RMSCommunicator>.Error("Malformed cached data"); }
                    catch (IOException) { if (Framework.LogEnabled) Log<RMSCommunicator>.Error("Malformed cached data"); }
                }

                // Execution only gets past this point with no connection, which means the cache
                // was empty, malformed or unreachable.
                if (_Connection != null) return;
                try
                {
                    // The try wraps the whole loop, so an ArgumentException or SocketException on
                    // one port stops the scan. The remaining ports are then not tried.
                    foreach (int port in _ServerPort)
                    {
                        if (Framework.LogEnabled)
                            Log<RMSCommunicator>.Information("Trying to connect to " + RMSCommunicator.ServerDomain + ":" + port);

                        if (Communicator.TryEstablishConnection(RMSCommunicator.ServerDomain, port, out RMSCommunicator._Connection))
                        {
                            // Raise event ConnectionReset
                            ConnectionReset?.Invoke();

                            // Add callback
                            RMSCommunicator._Connection.Opened += new EventHandler<ConnectionEventArgs>(_Connection_Opened);
                            RMSCommunicator._Connection.Closed += new EventHandler<ConnectionClosedEventArgs>(_Connection_Closed);

                            if (Framework.LogEnabled)
                                Log<RMSCommunicator>.Information("Server detected at: " + RMSCommunicator._Connection.RemoteServer);

                            // Storing the resolved end point lets the next connection skip the
                            // scan.
                            RMSStateCache<string>.Update<RMSCommunicator>("server:end-point", RMSCommunicator._Connection.RemoteServer.ToString());

                            break;
                        }
                    }
                }
                catch (ArgumentException) { if (Framework.LogEnabled) Log<RMSCommunicator>.Error("Server information is incorrect"); }
                catch (SocketException) { if (Framework.LogEnabled) Log<RMSCommunicator>.Error("Could not resolve server address"); }
            }
        }

        private static void Framework_Stopped()
        {
            RMSCommunicator._Connection?.Close();
        }

        private static void _Connection_Closed(object sender, Shark.Net.Data.ConnectionClosedEventArgs args)
        {
            // Raise event ConnectionClosed
            ConnectionClosed?.Invoke();
        }

        /// <summary>
        /// Reopening raises ConnectionReset, the same event raised right after a fresh connection.
        /// </summary>
        private static void _Connection_Opened(object sender, ConnectionEventArgs args)
        {
            // Raise event ConnectionReset
            ConnectionReset?.Invoke();
        }
        #endregion

        #region Emergency Mode
        /// <summary>
        /// Gets a value indicating whether emergency mode can be use or not.
        /// If true, after registered new client device to activate emergency mode,
        /// use method <see cref="GenerateEmergencyModeActivationKey"/> then broadcast to start emergency mode.
        /// </summary>
        public static bool IsEmergencyModeReady { get { return (RMSTime.Synchronized || RMSTime.Cached) && EmergencySessionID != null && EmergencyModeActivationToken > 0; } }

        /// <summary>
        /// Gets a value indicating whether current session is used in Emergency Mode and the Primary device is lost or not.
        /// </summary>
        public static bool IsEmergencySubstitute { get; private set; } = false;

        /// <summary>
        /// Gets a value indicates whether current session is Primary session or the Slave session (if true, it's Primary session)
        /// </summary>
        public static bool IsPrimary { get { return IsLoggedIn && !IsEmergencySubstitute; } }

        /// <summary>
        /// Gets or sets EmergencySessionID to send to server and assign to Client device in Identity Registration.
        /// </summary>
        public static string EmergencySessionID { get; private set; } = null;

        /// <summary>
        /// Gets or sets EmergencyModeActivationToken from server to send to Client device in Identity Registration.
        /// </summary>
        public static int EmergencyModeActivationToken { get; private set; } = 0;


        /// <summary>
        /// Store Emergency Session ID and Activation Token of Primary Session, also update cache.
        /// </summary>
        public static void SetEmergencyInformation(string sessionID, int activationToken)
        {
            EmergencySessionID = sessionID;
            EmergencyModeActivationToken = activationToken;
            RMSStateCache<string>.Update<RMSCommunicator>("session:slave", EmergencySessionID);
            RMSStateCache<int>.Update<RMSCommunicator>("session:token", EmergencyModeActivationToken);
        }

        /// <summary>
        /// Generates a key use to activate the Emergency mode in this Client device
        /// </summary>
        public static string GenerateEmergencyModeActivationKey()
        {
            if (!IsEmergencyModeReady) return null;
            // Each part is padded to at least three digits. For example, token 7 at millisecond 45
            // gives "007-045". The receiving side only uses the XOR of the two numbers.
            return EmergencyModeActivationToken.ToString("000") + "-" + RMSTime.UtcNow.Millisecond.ToString("000");
        }

        /// <summary>
        /// Activate Emergency mode using Emergency Session ID and
        /// provided arguments generated from the Primary Client device
        /// </summary>
        /// <param name="clientKey">Provided key generated from the Primary Client device using function <see cref="GenerateEmergencyModeActivationKey"/></param>
        /// <param name="serverKey">The session ID from server that will be sent to other devices</param>
        /// <returns>True if Emergency mode is activated, otherwise false</returns>
        public static bool ActivateEmergencyMode(string clientKey, string serverKey)
        {
            // Emergency mode is not activated
            if (PrimarySessionID != null || clientKey == null || serverKey == null) return false;

            // Verify formats
            string[] clientData = clientKey.Split(new string[] { "-" }, StringSplitOptions.None);
            // The key must be exactly two dash-separated integers and the server key one integer.
            // Anything else returns false without changing any state.
            if (clientData.Length != 2) return false;
            if (!int.TryParse(clientData[0], out int a1) || !int.TryParse(clientData[1], out int a2) || !int.TryParse(serverKey, out int k1)) return false;

            // Identifiy
            DateTime d1 = RMSTime.UtcNow;
            // The key is valid only when serverKey XOR a value built from the current UTC year,
            // month, day, hour and quarter-hour equals token XOR millisecond. The quarter-hour
            // term is Minute/15 truncated, times 1500: minute 37 gives 2, so 3000, and minute 59
            // gives 3, so 4500. Both devices must read RMSTime within the same hour and quarter,
            // which is why IsEmergencyModeReady requires synchronized or cached time.
            if ((k1 ^ (d1.Year ^ d1.Month ^ d1.Day ^ d1.Hour ^ (int)((double)d1.Minute / 15) * 1500)) != (a1 ^ a2)) return false;

            // Activate
            PrimarySessionID = EmergencySessionID;
            // If EmergencySessionID is set, IsLoggedIn turns true while IsPrimary stays false.
            IsEmergencySubstitute = true;
            
            EmergencyModeActivated?.Invoke();
            return true;
        }

        /// <summary>
        /// Deactivate Emergency mode.
        /// </summary>
        /// <returns>True if Emergency mode is deactivated, otherwise false</returns>
        public static bool DeactivateEmergencyMode()
        {
            // This only undoes a session taken over by ActivateEmergencyMode; a normal login is
            // left alone.
            if (PrimarySessionID == null || !IsEmergencySubstitute) return false;

            PrimarySessionID = null;
            IsEmergencySubstitute = false;
            EmergencyModeDeactivated?.Invoke();

            return true;
        }
        #endregion



        #region Login & Logout
        /// <summary>
        /// Gets a value indicating whether the client device is currently logged in to the Server or not.
        /// </summary>
        public static bool IsLoggedIn { get { return PrimarySessionID != null; } }

        /// <summary>
        /// Gets Session ID of the Primary. This value is always null if IsLoggedIn is false, and never null if IsLoggedIn is true.
        /// </summary>
        public static string PrimarySessionID { get; private set; } = null;

        /// <summary>
        /// Gets identity type of the current client device. Default is None (if the client device has not logged in)
        /// </summary>
        public static CredentialType CredentialType { get; private set; } = default(CredentialType);

        /// <summary>
        /// Gets a value indicates whether client device is currently logging in or not.
        /// </summary>
        public static bool IsLoggingIn { get; private set; } = false;

        /// <summary>
        /// Send a request to login to RMS Server.
        /// </summary>
        /// <param name="data">Login information</param>
        /// <returns>Login result from server</returns>
        public static LoginResult Login(LoginRequestData data)
        {
            // The lock is held for the whole network round trip, so other Request, Logout and
            // KeepAlive calls wait until the login finishes.
            lock (_Locker)
            {
                try
                {
                    IsLoggingIn = true;

                    // The outer scope keeps the connection open until PrimarySessionID is set.
                    // Without it, the inner KeepAlive in Request would close the connection on
                    // exit, because no session exists yet at that point.
                    return KeepAlive(() =>
                    {
                        // Send login request to server, the current activation ID should be null, otherwise login request will be rejected.
                        PrimarySessionID = null;
                        // This goes through the wrapped overload, so a transport failure yields
                        // null and is reported as InternalError.
                        LoginResultData result = Request<LoginRequestData, LoginResultData>("RMS:Login", data);

                        // Login success, set PrimarySessionID and CredentialType
                        if (result != null && result.Result == LoginResult.Success)
                        {
                            PrimarySessionID = result.CredentialID;
                            CredentialType = data.Type;

                            // Cache
                            RMSStateCache<string>.Update<RMSCommunicator>("session:main", PrimarySessionID);
                            RMSStateCache<CredentialType>.Update<RMSCommunicator>("session:main", CredentialType);

                            // Raise event LoggedIn
                            LoggedIn?.Invoke();
                        }

                        return result == null ? LoginResult.InternalError : result.Result;
                    });
                }
                finally
                {
                    // IsLoggingIn is reset even when the request throws.
                    IsLoggingIn = false;
                }
            }
        }

        /// <summary>
        /// Creates a special login request and send to server
        /// </summary>
        /// <param name="username">Username of account</param>
        /// <param name="password">Password of account</param>
        /// <param name="type">Identity type to login</param>
        /// <returns>Login result from server</returns>
        public static LoginResult Login(string username, string password, CredentialType type)
        {
            return Login(LoginRequestData.Create(username, password, type));
        }

        /// <summary>
        /// Send logout request to server.
        /// </summary>
        /// <param name="password">Password of account</param>
        /// <returns>True if password is correct, otherwise false.</returns>
        public static bool Logout(string password)
        {
            lock (_Locker)
            {
                // The password is sent as an MD5 hash, and the session is cleared only when the
                // server confirms it. A failed request counts as a wrong password. The check runs
                // before PrimarySessionID is cleared because the request carries it.
                if (PrimarySessionID != null && password != null && password.Length > 0 && Request<string, bool>("RMS:Validate", Cryptor.ToMD5(password), false))
                {
                    // Session is terminated, clear session data.
                    if (EmergencySessionID == PrimarySessionID)
                    {
                        RMSStateCache<string>.Update<RMSCommunicator>("session:slave", null);
                        EmergencySessionID = null;
                    }

                    PrimarySessionID = null;
                    RMSStateCache<string>.Update<RMSCommunicator>("session:main", null);

                    IsEmergencySubstitute = false;
                    EmergencyModeActivationToken = 0;
                    EmergencySessionID = null;

                    // Inside a KeepAlive scope the connection stays open. The last scope closes it
                    // on exit, because the device is no longer logged in.
                    if (_KeepAliveLevel == 0)
                        _Connection?.Close();

                    // Raise event LoggedOut
                    LoggedOut?.Invoke();

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Retires the Client device from its identity.
        /// This will clear the Session ID and the Client device need to resend Identity Registration...
        /// </summary>
        /// <returns>True if the device is logged, otherwise false</returns>
        public static bool Retire()
        {
            lock (_Locker)
            {
                // The session is cleared locally only. Nothing is sent to the server, and the
                // emergency data is kept.
                if (IsLoggedIn)
                {
                    PrimarySessionID = null;
                    RMS.Runtime.RMSStateCache<string>.Update<RMSCommunicator>("session:main", null);

                    lock (_Locker)
                    {
                        if (_KeepAliveLevel == 0)
                            _Connection?.Close();
                    }

                    // Raise event LoggedOut
                    LoggedOut?.Invoke();

                    return true;
                }

                return false;
            }
        }
        #endregion

        #region Request
        /// <summary>
        /// Sends a request to the server
        /// </summary>
        /// <typeparam name="TReturn">Returning result type</typeparam>
        /// <param name="serviceName">Service name</param>
        /// <param name="data">Accompying data</param>
        /// <param name="result">The returning result will be stored here if the results are successful, otherwise null.</param>
        /// <returns></returns>
        public static RequestResult Request<TReturn>(string serviceName, object data, out TReturn result)
        {
            try
            {
                lock (_Locker)
                {
                    // Outside KeepAlive each call connects on demand; inside a scope, the scope
                    // has already connected.
                    if (_KeepAliveLevel == 0)
                        _EstablishConnection();

                    if (_Connection == null)
                    {
                        result = default(TReturn);
                        return RequestResult.RequestFailed;
                    }

                    return Communicator.Request(_Connection, serviceName, data, out result);
                }
            }
            finally
            {
                // While logged out, a bare call opens and closes the connection every time. A
                // logged-in device keeps it open.
                if (_KeepAliveLevel == 0 && !IsLoggedIn && _Connection != null)
                    _Connection.Close();
            }
        }
        
        /// <summary>
        /// Sends a request to the server
        /// </summary>
        /// <typeparam name="TReturn">Returning result type</typeparam>
        /// <param name="serviceName">Service name</param>
        /// <param name="data">Accompying data</param>
        /// <param name="onFailed">Retrived if accurred due to client device invalid or session is terminated</param>
        /// <returns></returns>
        public static TReturn Request<TReturn>(string serviceName, object data, TReturn onFailed = default(TReturn))
        {
            // Because data is typed object, this call binds to the raw overload above, not to the
            // wrapped one that adds the session.
            return Request(serviceName, data, out TReturn result) == RequestResult.Success ? result : onFailed;
        }



        /// <summary>
        /// Sends a request to the server
        /// </summary>
        /// <typeparam name="TData">Accompying data</typeparam>
        /// <typeparam name="TReturn">Returning result type</typeparam>
        /// <param name="serviceName">Service name</param>
        /// <param name="data">Accompying data</param>
        /// <param name="result">The returning result will be stored here if the results are successful, otherwise null.</param>
        /// <returns></returns>
        public static RequestResult Request<TData, TReturn>(string serviceName, TData data, out TReturn result)
        {
            // The state starts as RequestFailed. It is overwritten by the transport result, then
            // by the mapping of the server's code.
            RequestResult state = RequestResult.RequestFailed;
            result = KeepAlive(() =>
            {
                // Every call carries the current session and credential type, which are null and
                // default when logged out.
                state = Request<RMSResponse<TReturn>>(serviceName, new RMSRequest<TData>(PrimarySessionID, CredentialType, data), out RMSResponse<TReturn> ret);
                if (state == RequestResult.Success)
                {
                    switch (ret.Result)
                    {
                        // A terminated session clears the same state Logout clears and raises
                        // LoggedOut. Closing the connection is left to the KeepAlive exit.
                        case RMSRequestResult.InvalidSessionID:
                            // The session is terminated
                            if (EmergencySessionID == PrimarySessionID)
                            {
                                RMSStateCache<string>.Update<RMSCommunicator>("session:slave", null);
                                EmergencySessionID = null;
                            }
                            PrimarySessionID = null;
                            RMSStateCache<string>.Update<RMSCommunicator>("session:main", null);

                            IsEmergencySubstitute = false;
                            EmergencyModeActivationToken = 0;
                            EmergencySessionID = null;

                            // Raise event LoggedOut
                            LoggedOut?.Invoke();
                            state = RequestResult.RequestRejected;

                            return default(TReturn);

                        case RMSRequestResult.InvalidServiceFormat:
                            state = RequestResult.RequestRejected;
                            return default(TReturn);

                        case RMSRequestResult.WrongServicePermissionLevel:
                            state = RequestResult.WrongPasswword;
                            return default(TReturn);

                        case RMSRequestResult.Success:
                            state = RequestResult.Success;
                            return ret.Data;

                        default:
                            // An unknown server code maps to the enum's default value.
                            state = default(RequestResult);
                            return default(TReturn);
                    }
                }

                // Reached on transport failure; state keeps the value the raw Request returned.
                return default(TReturn);
            });

            return state;
        }

        /// <summary>
        /// Sends a request to the server
        /// </summary>
        /// <typeparam name="TData">Accompying data</typeparam>
        /// <typeparam name="TReturn">Returning result type</typeparam>
        /// <param name="serviceName">Service name</param>
        /// <param name="data">Accompying data</param>
        /// <param name="onFailed">Retrived if accurred due to client device invalid or session is terminated</param>
        /// <returns></returns>
        public static TReturn Request<TData, TReturn>(string serviceName, TData data, TReturn onFailed = default(TReturn))
        {
            return Request(serviceName, data, out TReturn result) == RequestResult.Success ? result : onFailed;
        }
        #endregion

        #region KeepAlive
        /// <summary>
        /// Keep opening the connection to the server while the action is executed.
        /// Use this method if you have to call multiple Requests continuously during the same background working process.
        /// After the action is completed, the connection will be closed if Client device is not logged.
        /// </summary>
        /// <param name="action">The action to be call</param>
        public static void KeepAlive(Action action)
        {
            if (action == null) throw new ArgumentNullException("action");
            try
            {
                lock (_Locker)
                {
                    if (_KeepAliveLevel == 0)
                        _EstablishConnection();

                    // The counter is incremented after connecting so nested scopes reuse the
                    // connection. The action runs outside the lock, and the finally block always
                    // decrements.
                    _KeepAliveLevel++;
                }

                action();
            }
            finally
            {
                lock (_Locker)
                {
                    _KeepAliveLevel--;
                    // Only the outermost scope closes the connection, and only when logged out. A
                    // login made inside the scope keeps the connection open.
                    if (_KeepAliveLevel == 0 && !IsLoggedIn && _Connection != null)
                        _Connection.Close();
                }
            }
        }


        /// <summary>
        /// Keep opening the connection to the server while the action is executed.
        /// Use this method if you have to call multiple Requests continuously during the same background working process.
        /// After the action is completed, the connection will be closed if Client device is not logged.
        /// </summary>
        /// <param name="action">The action to be call</param>
        public static T KeepAlive<T>(Func<T> action)
        {
            if (action == null) throw new ArgumentNullException("action");
            try
            {
                lock (_Locker)
                {
                    if (_KeepAliveLevel == 0)
                        _EstablishConnection();

                    // This mirrors KeepAlive(Action) but returns the action's value.
                    _KeepAliveLevel++;
                }

                return action();
            }
            finally
            {
                lock (_Locker)
                {
                    _KeepAliveLevel--;
                    if (_KeepAliveLevel == 0 && !IsLoggedIn && _Connection != null)
                        _Connection.Close();
                }
            }
        }
        #endregion
    }
}
