/*
 * Keeps this terminal attached to a host and mirrors the host's data locally. While not started,
 * SynchronizationTask broadcasts the terminal's own listening port over UDP. A host then calls
 * JoinHost, which stores the connection and endpoint, may wipe local caches, and raises
 * OnHostRegistered. Once started, SynchronizationTask sends the pending per-type update request,
 * applies the reply under Host.LockDataSynchronization and records the new timestamps.
 * RequestCasual and its RMS and async variants all use the shared static _Connection. A lost
 * connection or a timed-out ping calls LeaveHost, which resets that shared state, and JoinHost and
 * LeaveHost serialize on _Singleton.
 */
using Shark.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RMS.Data;
using RMS.Net;
using Shark.Runtime;
using Shark.Utilities;
using Shark;
using RMS.Runtime;

namespace POS.Net
{
    /// <summary>
    /// It acts as an application gate to communicate with a host instance for requesting
    /// services and processing announcements. Also, every client in fact infect itself
    /// automatically to the host as soon as a host instance online.
    /// </summary>
    public sealed class Client : Shark.Worker, Shark.Components.IAutomation
    {
        /// <summary>
        /// Active host connection. JoinHost sets it, LeaveHost closes and nulls it, and every
        /// request helper passes it to Communicator.
        /// </summary>
        private static Connection _Connection = null;
        /// <summary>
        /// Last joined host endpoint, restored from the state cache by the static constructor and
        /// overwritten on each join.
        /// </summary>
        private static IPEndPoint _LastHost = null;
        /// <summary>
        /// Makes the image-loading job in SynchronizationTask run only once per process, on the
        /// first pass that reaches the ready check.
        /// </summary>
        private static bool _FirstSynchronization = true;

        /// <summary>
        /// Per data type UTC timestamp of the last host update applied here. Access is guarded by
        /// locking this dictionary itself, and JoinHost clears it when local data must be
        /// resynchronised.
        /// </summary>
        internal static Dictionary<POS.Data.DataTypes, DateTime> _LastDataSynchronizedUtc = new Dictionary<POS.Data.DataTypes, DateTime>();
        /// <summary>
        /// The pending-request dictionary instance last sent successfully. It is compared by
        /// reference, so the same instance is not sent twice; a new request needs a new dictionary
        /// assigned to _LastPendingUpdateRequest.
        /// </summary>
        private static Dictionary<POS.Data.DataTypes, DateTime> _LastCommittedUpdateRequest = null;
        /// <summary>
        /// Request to send on the next synchronization pass, mapping each data type to a timestamp.
        /// It is assigned outside this class and only read here.
        /// </summary>
        internal static Dictionary<POS.Data.DataTypes, DateTime> _LastPendingUpdateRequest = null;

        /// <summary>
        /// Specifies a value to check if client is started (connected to the host) or not.
        /// </summary>
        public static bool Started { get; internal set; } = false;
        /// <summary>
        /// Specifies a value to check if client is ready to use.
        /// </summary>
        public static bool Ready { get; internal set; } = false;

        /// <summary>
        /// Sole instance, since the constructor is private. JoinHost and LeaveHost also use it as
        /// their lock object.
        /// </summary>
        internal static Client _Singleton = new Client();

        /// <summary>
        /// Initialises the <see cref="Client"/> class.
        /// </summary>
        static Client()
        {
            // Expected format is "address:port", as written by JoinHost from
            // IPEndPoint.ToString().
            string endPoint = RMSStateCache<string>.Retrive("client:host:last", null);

            if (endPoint != null)
            {
                string[] IPs = endPoint.Split(':');
                IPAddress iPAddress = null;
                int port = -1;

                if (IPs.Length == 2 && IPAddress.TryParse(IPs[0], out iPAddress) && int.TryParse(IPs[1], out port))
                    _LastHost = new IPEndPoint(iPAddress, port);
            }
        }

        /// <summary>
        /// Private so that _Singleton is the only instance.
        /// </summary>
        private Client()
        {
        }

        /// <summary>
        /// Synchronisation worker, searches for a host while this client is not started
        /// and synchronises the data with the host otherwise.
        /// </summary>
        /// <param name="state"></param>
        static void SynchronizationTask(object state)
        {
            // While not joined, broadcasts this terminal's own listening port as 4 raw bytes to
            // the host's broadcast port (UDP) once per pass, so a host can find it and connect back.
            if (!Started)
            {
                try
                {
                    // A new UdpClient is created on each pass and passed as the async state, so
                    // BeginSendBroadCastCallback can call EndSend on it.
                    UdpClient client = new UdpClient();
                    byte[] buffer = new byte[sizeof(int)];

                    // Copies the port int into 4 bytes in the machine's memory order. For example,
                    // port 8080 (0x1F90) becomes 90 1F 00 00 on a little-endian machine.
                    Buffer.BlockCopy(new int[] { Shark.Net.Server<Shark.Net.Protocols.Fat>.Port }, 0, buffer, 0, sizeof(int));

                    client.BeginSend(buffer, sizeof(int), new IPEndPoint(Business.Shop.HostSearchAddress, Host.BroadcastPort), BeginSendBroadCastCallback, client);
                }
                catch (SocketException)
                {
                    if (Shark.Framework.LogEnabled)
                        Log<Client>.Error("Could not send host searching UDP package");
                }

                // Joining the current thread with a timeout just waits about one second, pacing
                // the broadcasts.
                System.Threading.Thread.CurrentThread.Join(1000);
            }
            else if (!Host.Started)
            {
                // Local snapshot, so a concurrent reassignment of the field cannot change the
                // request mid-pass. The same reference is later stored as committed.
                Dictionary<POS.Data.DataTypes, DateTime> _LastPendingUpdate = _LastPendingUpdateRequest;

                // Sends only when there is a non-empty request that differs by reference from the
                // one already committed.
                if (_LastPendingUpdate != null && _LastPendingUpdate != _LastCommittedUpdateRequest && _LastPendingUpdate.Count > 0)
                {
                    // _EmptyResult is a sentinel passed as onFailed. RequestCasual returns it when
                    // not started or on failure, so reference equality separates a failed request
                    // from a real reply.
                    POS.Data.ShopData _EmptyResult = POS.Data.ShopData.Create(),
                        _Result = Client.RequestCasual<POS.Data.ShopData>("POS.Data.Get_5_1_1015", _LastPendingUpdate, _EmptyResult);

                    // Data is applied only for a real reply that carries ExistingRecords.
                    if (_Result != _EmptyResult && _Result != null && _Result.ExistingRecords != null)
                    {
                        // Each entity type is updated only if ExistingRecords has its key.
                        // LastDataUpdate is indexed with the same key, so the reply must hold a
                        // timestamp for every type listed in ExistingRecords.
                        Host.LockDataSynchronization(delegate ()
                        {
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Order))
                                Business.SynchronizedEntity<RMS.Data.OrderData>.Update(_Result.Orders, _Result.ExistingRecords[POS.Data.DataTypes.Order], _Result.LastDataUpdate[POS.Data.DataTypes.Order]);
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.OrderedItem))
                                Business.SynchronizedEntity<RMS.Data.OrderedItemData>.Update(_Result.OrderedItems, _Result.ExistingRecords[POS.Data.DataTypes.OrderedItem], _Result.LastDataUpdate[POS.Data.DataTypes.OrderedItem]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Table))
                                Business.SynchronizedEntity<RMS.Data.TableData>.Update(_Result.Tables, _Result.ExistingRecords[POS.Data.DataTypes.Table], _Result.LastDataUpdate[POS.Data.DataTypes.Table]);
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.TableGroup))
                                Business.SynchronizedEntity<RMS.Data.TableGroupData>.Update(_Result.TableGroups, _Result.ExistingRecords[POS.Data.DataTypes.TableGroup], _Result.LastDataUpdate[POS.Data.DataTypes.TableGroup]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.MenuItem))
                                Business.SynchronizedEntity<RMS.Data.MenuItemData>.Update(_Result.MenuItems, _Result.ExistingRecords[POS.Data.DataTypes.MenuItem], _Result.LastDataUpdate[POS.Data.DataTypes.MenuItem]);
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.MenuGroup))
                                Business.SynchronizedEntity<RMS.Data.MenuGroupData>.Update(_Result.MenuGroups, _Result.ExistingRecords[POS.Data.DataTypes.MenuGroup], _Result.LastDataUpdate[POS.Data.DataTypes.MenuGroup]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Staff))
                                Business.SynchronizedEntity<RMS.Data.StaffData>.Update(_Result.Staffs, _Result.ExistingRecords[POS.Data.DataTypes.Staff], _Result.LastDataUpdate[POS.Data.DataTypes.Staff]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Currency))
                                Business.SynchronizedEntity<RMS.Data.CurrencyData>.Update(_Result.Currencies, _Result.ExistingRecords[POS.Data.DataTypes.Currency], _Result.LastDataUpdate[POS.Data.DataTypes.Currency]);
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Fee))
                                Business.SynchronizedEntity<RMS.Data.FeeData>.Update(_Result.Fees, _Result.ExistingRecords[POS.Data.DataTypes.Fee], _Result.LastDataUpdate[POS.Data.DataTypes.Fee]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Note))
                                Business.SynchronizedEntity<RMS.Data.NoteData>.Update(_Result.Notes, _Result.ExistingRecords[POS.Data.DataTypes.Note], _Result.LastDataUpdate[POS.Data.DataTypes.Note]);

                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.Printer))
                                Business.SynchronizedEntity<RMS.Data.PrinterData>.Update(_Result.Printers, _Result.ExistingRecords[POS.Data.DataTypes.Printer], _Result.LastDataUpdate[POS.Data.DataTypes.Printer]);
                            if (_Result.ExistingRecords.ContainsKey(POS.Data.DataTypes.PrintingGroup))
                                Business.SynchronizedEntity<RMS.Data.PrintingGroupData>.Update(_Result.PrintingGroups, _Result.ExistingRecords[POS.Data.DataTypes.PrintingGroup], _Result.LastDataUpdate[POS.Data.DataTypes.PrintingGroup]);

                            // A configuration in the reply also triggers fetching the language
                            // table and the bill header image from the host.
                            if (_Result.Configuration != null)
                            {
                                Parallel.Start(delegate ()
                                {
                                    Dictionary<string, string> _Language = Client.RequestCasual<Dictionary<string, string>>("POS.Host.Language.Get_5_0_1000", null);

                                    if (_Language != null)
                                    {
                                        // Each entry is cached under a "language." prefix, so key
                                        // "Pay" is stored as "language.Pay", and the table is then
                                        // mounted.
                                        foreach (var item in _Language)
                                            RMSStateCache<string>.Update("language." + item.Key, item.Value);

                                        RMS.Common.Language.Mount(_Language);
                                    }

                                    byte[] _BillHeader = Client.RequestCasual<byte[]>("POS.Host.BillHeader_5_0_1000", null);

                                    if (_BillHeader != null)
                                    {
                                        try
                                        {
                                            // The header is written to
                                            // DataDirectory/templates/bill-header.jpg, and the
                                            // folder is created first if missing. IOException is
                                            // caught and ignored.
                                            string _BillHeaderDir = System.IO.Path.Combine(Framework.DataDirectory, "templates");

                                            if (!System.IO.Directory.Exists(_BillHeaderDir))
                                                System.IO.Directory.CreateDirectory(_BillHeaderDir);

                                            System.IO.File.WriteAllBytes(System.IO.Path.Combine(_BillHeaderDir, "bill-header.jpg"), _BillHeader);
                                        }
                                        catch (System.IO.IOException)
                                        {
                                        }
                                    }
                                });

                                // Configuration is assigned after handing the fetch delegate to
                                // Parallel.Start.
                                Business.Configuration.Data = _Result.Configuration;
                            }
                        });

                        // Records the reply's per-type timestamps after the data lock is released.
                        // This requires LastDataUpdate to be non-null.
                        lock (_LastDataSynchronizedUtc)
                        {
                            foreach (var _DataUpdate in _Result.LastDataUpdate)
                                _LastDataSynchronizedUtc[_DataUpdate.Key] = _DataUpdate.Value;
                        }
                    }

                    // Runs for any reply that is not the sentinel, including a null one. Such a
                    // reply still marks this request as committed.
                    if (_Result != _EmptyResult)
                    {
                        // Ready means at least one staff member, table and menu item each exist
                        // locally.
                        Ready = Business.BusinessEntity<Business.Staff, StaffData>.Count > 0 && Business.BusinessEntity<Business.Table, TableData>.Count > 0 && Business.BusinessEntity<Business.MenuItem, MenuItemData>.Count > 0;

                        if (_FirstSynchronization)
                        {
                            _FirstSynchronization = false;

                            // One-time background image load. Staff are filtered to those without
                            // a loaded image and copied with ToArray, while all menu items are
                            // loaded.
                            Parallel.Queue(delegate ()
                            {
                                foreach (var item in Business.BusinessEntity<Business.Staff, StaffData>.All.Where(i => !i.ImageLoaded).ToArray())
                                    item.LoadImage();

                                foreach (var menuItem in Business.BusinessEntity<Business.MenuItem, MenuItemData>.All)
                                    menuItem.LoadImage();
                            });
                        }

                        // Committing by reference stops the same request from being resent on the
                        // next pass.
                        _LastCommittedUpdateRequest = _LastPendingUpdate;
                    }
                }
                else if (_LastPendingUpdate != null)
                {
                    Ready = Business.BusinessEntity<Business.Staff, StaffData>.Count > 0 && Business.BusinessEntity<Business.Table, TableData>.Count > 0 && Business.BusinessEntity<Business.MenuItem, MenuItemData>.Count > 0;

                    if (_FirstSynchronization)
                    {
                        _FirstSynchronization = false;

                        Parallel.Queue(delegate ()
                        {
                            foreach (var item in Business.BusinessEntity<Business.Staff, StaffData>.All.Where(i => !i.ImageLoaded).ToArray())
                                item.LoadImage();

                            foreach (var menuItem in Business.BusinessEntity<Business.MenuItem, MenuItemData>.All)
                                menuItem.LoadImage();
                        });
                    }
                }

                // Synchronization passes repeat about every 100 ms, faster than the one-second
                // broadcast pace.
                System.Threading.Thread.CurrentThread.Join(100);
            }
        }

        /// <summary>
        /// Clears up the host connection (if in use) making this instance to
        /// be out the POS-Net layout.
        /// </summary>
        public static void LeaveHost()
        {
            // Serializes with JoinHost. JoinHost calls this method while holding the same lock,
            // and Monitor locks are reentrant on the same thread.
            lock (_Singleton)
            {
                // Tells the host this terminal is leaving. The result only affects logging, and
                // the local cleanup below runs either way.
                if (Communicator.Request<bool>(_Connection, "POS.Host.Leave_5_0_1000", RMSCommunicator.EmergencyModeActivationToken, false))
                {
                    if (Framework.LogEnabled)
                        Log<Client>.Information("Host is unregistered", "Address: " + HostEndPoint);
                }

                // Signs out the current staff member, since their session belonged to the host
                // being left.
                Business.Staff._Current = null;

                // Clearing HostEndPoint marks the client as not joined, so the next JoinHost call
                // takes its first branch.
                _Connection?.Close();
                _Connection = null;

                Started = false;
                HostEndPoint = null;

                // Releases table locks held through the old host.
                Business.Table._ClearTableLocks();
            }
        }
        /// <summary>
        /// Joins a host using the given connection and host authentication token.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="token"></param>
        /// <param name="session"></param>
        /// <param name="lastHostOrderDataModifiedUtc"></param>
        public static void JoinHost(Connection connection, int token, string session, DateTime lastHostOrderDataModifiedUtc)
        {
            lock (_Singleton)
            {
                IPEndPoint _Address = connection == null || Communicator.IsLocalAddress(connection.RemoteServer.Address) ? new IPEndPoint(IPAddress.Loopback, connection?.RemoteServer.Port ?? Shark.Net.Server<Shark.Net.Protocols.Fat>.Port) : connection.RemoteServer;

                // No endpoint means this client is not joined yet.
                if (HostEndPoint == null)
                {
                    // Local sync timestamps and caches are wiped when this terminal is not the
                    // host and either the session differs or its newest order or ordered-item
                    // change is later than the host's. This forces a full resynchronization.
                    if (!Host.Started && (RMSCommunicator.EmergencySessionID != session || new DateTime[] { Business.SynchronizedEntity<RMS.Data.OrderData>.LastDataModifiedUtc, Business.SynchronizedEntity<RMS.Data.OrderedItemData>.LastDataModifiedUtc }.Max() > lastHostOrderDataModifiedUtc))
                    {
                        lock (_LastDataSynchronizedUtc)
                        {
                            _LastDataSynchronizedUtc.Clear();
                        }

                        Shark.Runtime.CacheController.ClearAll(RMSTime.BeginOfTime);
                    }

                    Business.Staff._Current = null;

					RMSCommunicator.SetEmergencyInformation(session, token);

					// Must follow computing _Address, which reads connection.RemoteServer.
					if (connection != null)
                        connection.RemoteServer = null; // Prepare for Transfer.

                    _Connection = connection;

                    HostEndPoint = _LastHost = _Address;

                    // Persisted so the static constructor can restore _LastHost on the next start.
                    RMSStateCache<string>.Update("client:host:last", _Address.ToString());

                    // Started is true only when this machine also runs the host and _Address is a
                    // local server.
                    Started = Host.Started && Communicator.IsLocalServer(_Address);

                    Ready = Business.BusinessEntity<Business.Staff, StaffData>.Count > 0 && Business.BusinessEntity<Business.Table, TableData>.Count > 0 && Business.BusinessEntity<Business.MenuItem, MenuItemData>.Count > 0;

                    if (Framework.LogEnabled)
                        Log<Client>.Information("Host is registered", "Address: " + HostEndPoint);

                    // The event is raised while _Singleton is still locked.
                    OnHostRegistered?.Invoke();
                }
                else if (RMSCommunicator.EmergencySessionID != session || RMSCommunicator.EmergencyModeActivationToken != token || new DateTime[] { Business.SynchronizedEntity<RMS.Data.OrderData>.LastDataModifiedUtc, Business.SynchronizedEntity<RMS.Data.OrderedItemData>.LastDataModifiedUtc }.Max() > lastHostOrderDataModifiedUtc) // Transferring another host.
                {
                    // Leaves the current host first, which nulls HostEndPoint, stops the
                    // connection and clears the staff and table state before the new host is
                    // adopted.
                    LeaveHost();

                    if (!Host.Started && (RMSCommunicator.EmergencySessionID != session || new DateTime[] { Business.SynchronizedEntity<RMS.Data.OrderData>.LastDataModifiedUtc, Business.SynchronizedEntity<RMS.Data.OrderedItemData>.LastDataModifiedUtc }.Max() > lastHostOrderDataModifiedUtc))
                    {
                        lock (_LastDataSynchronizedUtc)
                        {
                            _LastDataSynchronizedUtc.Clear();
                        }

                        Shark.Runtime.CacheController.ClearAll(RMSTime.BeginOfTime);
                    }

					RMSCommunicator.SetEmergencyInformation(session, token);

					if (connection != null)
                        connection.RemoteServer = null; // Prepare for Transfer.

                    _Connection = connection;

                    HostEndPoint = _LastHost = _Address;

                    RMSStateCache<string>.Update("client:host:last", _Address.ToString());

                    Started = Host.Started && Communicator.IsLocalServer(_Address);

                    Ready = Business.BusinessEntity<Business.Staff, StaffData>.Count > 0 && Business.BusinessEntity<Business.Table, TableData>.Count > 0 && Business.BusinessEntity<Business.MenuItem, MenuItemData>.Count > 0;

                    if (Framework.LogEnabled)
                        Log<Client>.Information("Host is registered", "Address: " + HostEndPoint);

                    OnHostRegistered?.Invoke();
                }
            }
        }

        /// <summary>
        /// Invokes when a host is connected to this client.
        /// </summary>
        public static event OnHostRegisteredHandler OnHostRegistered;

        /// <summary>
        /// Gets the host network connection.
        /// </summary>
        public static System.Net.IPEndPoint HostEndPoint { get; private set; }

        /// <summary>
        /// Sends an RMS request to the host using this client.
        /// </summary>
        /// <typeparam name="TData"></typeparam>
        /// <typeparam name="TReturn"></typeparam>
        /// <param name="onFailed"></param>
        /// <param name="serviceName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static TReturn RequestRMS<TData, TReturn>(string serviceName, TData data, TReturn onFailed = default(TReturn))
        {
            // Wraps data in an RMSRequest with an emergency credential "token:port". For example,
            // token 1234 and local port 8080 give "1234:8080". The port comes from the
            // connection's local server or falls back to the Fat server port.
            var _Response = Client.RequestCasual<RMSResponse<TReturn>>(serviceName, new RMSRequest<TData>(string.Concat(RMSCommunicator.EmergencyModeActivationToken, ":", _Connection?.Protocol.LocalServer.Port ?? Shark.Net.Server<Shark.Net.Protocols.Fat>.Port), RMS.Security.CredentialType.Emergency, data));

            // An access-denied reply signs out the current staff member.
            if (_Response?.Result == RMSRequestResult.AccessDenied)
                Business.Staff.Current = null;

            // Data is returned only on Succeed. A null response or any other result gives
            // onFailed.
            return _Response != null && _Response.Result == RMSRequestResult.Succeed ? _Response.Data : onFailed;
        }
        /// <summary>
        /// Sends a casual request to the host using this client.
        /// </summary>
        /// <typeparam name="TReturn"></typeparam>
        /// <param name="onFailed"></param>
        /// <param name="serviceName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static TReturn RequestCasual<TReturn>(string serviceName, object data, TReturn onFailed = default(TReturn))
        {
            // When not started, no network call is made and onFailed is returned.
            if (Client.Started)
            {
                RequestResult _Result = RequestResult.LostConnection;
                TReturn _Response;

                // Any non-success result returns onFailed. LostConnection also detaches from the
                // host, so later requests fail fast until a new join.
                if ((_Result = Communicator.Request<TReturn>(_Connection, serviceName, data, out _Response)) != RequestResult.Succeed)
                {
                    _Response = onFailed;

                    if (_Result == RequestResult.LostConnection)
                    {
                        Client.LeaveHost();
                    }
                }

                return _Response;
            }
            else
            {
                return onFailed;
            }
        }


        /// <summary>
        /// Sends an RMS request to the host using this client.
        /// </summary>
        /// <typeparam name="TData"></typeparam>
        /// <typeparam name="TReturn"></typeparam>
        /// <param name="onFailed"></param>
        /// <param name="serviceName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static void RequestRMSASync<TData, TReturn>(string serviceName, TData data, TReturn onFailed = default(TReturn), AsyncOperationCallback<TReturn> handler = null, object state = null)
        {
			// The inner call gets null as onFailed, so a failed request reaches the callback as a
			// null response, which is then mapped to onFailed for the handler.
			Client.RequestCasualAsync<RMSResponse<TReturn>>(serviceName, new RMSRequest<TData>(string.Concat(RMSCommunicator.EmergencyModeActivationToken, ":", _Connection?.Protocol.LocalServer.Port ?? Shark.Net.Server<Shark.Net.Protocols.Fat>.Port), RMS.Security.CredentialType.Emergency, data), null, new AsyncOperationCallback<RMSResponse<TReturn>>(delegate (RMSResponse<TReturn> _Response, object _State)
            {
                if (_Response?.Result == RMSRequestResult.AccessDenied)
                    Business.Staff.Current = null;

                handler?.Invoke(_Response != null && _Response.Result == RMSRequestResult.Succeed ? _Response.Data : onFailed, state);
            }));
        }

        /// <summary>
        /// Async counterpart of RequestCasual. The callback receives the response only on Succeed
        /// and otherwise gets onFailed, and LostConnection leaves the host first.
        /// </summary>
        public static void RequestCasualAsync<TReturn>(string serviceName, object data, TReturn onFailed = default(TReturn), AsyncOperationCallback<TReturn> callback = null, object state = null)
        {
            if (Client.Started)
            {
                Shark.Net.Communicator.RequestAsync<TReturn>(_Connection, serviceName, data, delegate (Shark.Net.RequestResult result, TReturn response, object s)
                {
                    if (result == Shark.Net.RequestResult.LostConnection)
                    {
                        Client.LeaveHost();
                    }

                    callback?.Invoke(result == Shark.Net.RequestResult.Succeed ? response : onFailed, state);
                }, null, default(TReturn));
            }
            else
            {
                callback?.Invoke(onFailed, state);
            }
        }

        /// <summary>
        /// Intializes POS.Client behavior.
        /// </summary>
        protected override void Initialise()
        {
            // Registers the two background loops. The synchronization and ping tasks each pace
            // themselves with their own waits.
            RegisterTask(new Task(SynchronizationTask), null, true);
            RegisterTask(new Task(HostPingTask), null, true);
        }

        /// <summary>
        /// Completes the UDP send started in SynchronizationTask and logs whether it succeeded. The
        /// socket is taken from AsyncState.
        /// </summary>
        private static void BeginSendBroadCastCallback(IAsyncResult result)
        {
            try
            {
                (result.AsyncState as UdpClient).EndSend(result);

                if (Shark.Framework.LogEnabled)
                    Log<Client>.Information("Host searching UDP package is sent (BroadCast)");
            }
            catch (SocketException)
            {
                if (Shark.Framework.LogEnabled)
                    Log<Client>.Error("Could not send host searching UDP package");
            }
        }

        /// <summary>
        /// The IAutomation members forward to the Worker base, so the automation interface can
        /// start and stop the registered tasks.
        /// </summary>
        bool Shark.Components.IAutomation.IsRunning => base.IsRunning;

        void Shark.Components.IAutomation.Start()
        {
            base.Start();
        }
        void Shark.Components.IAutomation.Stop()
        {
            base.Stop();
        }
        
        static void HostPingTask(object state)
        {
            // A timed-out connection is dropped through LeaveHost. A null connection counts as not
            // timed out.
            if (_Connection?.IsTimeout ?? false)
            {
                LeaveHost();
            }

            // Checks the connection about once per second.
            System.Threading.Thread.CurrentThread.Join(1000);
        }
    }
}
