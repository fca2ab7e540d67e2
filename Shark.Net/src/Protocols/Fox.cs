/*
 * Implements a two-version request/response network protocol on top of the NetworkProtocol base.
 * In the handshake the active side probes the peer, learns its version and its table of service
 * names to IDs, and then frames requests and responses on the connection streams. What is learned
 * about a remote endpoint (mode, startup stamp, service table) sits in a static cache shared by
 * every instance that talks to that endpoint, so later connections skip the probing. Each instance
 * keeps its role in the _WorkingMode flags, which decide whether ReadMessage parses requests or
 * responses. A FIFO of pending transactions pairs each response with the request sent before it.
 */
using Shark.IO;
using Shark.Net.Data;
using Shark.Runtime;
using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Shark.Net.Protocols
{
    /// <summary>
    /// Provides information and utilities to configurate <term>FOX Protocol</term>
    /// </summary>
    [GUISupport("Networking", "FOX Protocol", "Provides information and utilities to configurate FOX Protocol")]
    public class Fox : NetworkProtocol<Fox>
    {
        /// <summary>
        /// Keyed by the remote server's ToString(). Each entry is one mutable object that every Fox
        /// instance connected to that endpoint shares, so it is locked both when looked up and when
        /// changed.
        /// </summary>
        private static Dictionary<string, FoxServerCooperationInfo> _ServerCooperationInfoCache = new Dictionary<string, FoxServerCooperationInfo>();
        /// <summary>
        /// These three settings are read from StoredStates once, when the type is initialized,
        /// using the given defaults. The matching public setters write any change back.
        /// </summary>
        private static bool _CanKeepAliveAsResponder = StoredStates.GetBool<Fox>("can-keep-alive-as-responder", true);
        private static bool _CanKeepAliveAsRequestor = StoredStates.GetBool<Fox>("can-keep-alive-as-requestor", true);
        private static int _ConnectionCloseTimeout = StoredStates.GetInt32<Fox>("connection-close-timeout", 1000);

        /// <summary>
        /// Signature used to identify FOX Protocol version 1
        /// </summary>
        [GUISupport("Information", "Fox 1 signature", "Signature used to identify FOX Protocol version 1")]
        public static string Signature { get; private set; } = "Shark.Networking.Communicator, shark.networking, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null".ToMD5();
        /// <summary>
        /// Points at the cache entry for this connection's endpoint, set in Initialize, and doubles
        /// as the lock for that entry's fields. A keep-alive role switch in ProcessProtocolRequest
        /// replaces it with a private object that is not in the cache.
        /// </summary>
        private FoxServerCooperationInfo _ServerCooperationInfo = null;
        /// <summary>
        /// A combination of version, role and KeepAlive flags. _Is tests it, and handshaking,
        /// keep-alive requests and Initialize rewrite it.
        /// </summary>
        private FoxModes _WorkingMode = FoxModes.Unknown;
        /// <summary>
        /// Holds one entry for each request written and not yet answered: a ulong transaction ID
        /// for a Shark request, or the FoxServices value for a protocol request. _ReadResponse
        /// dequeues in FIFO order, so responses must come back in the order their requests were
        /// sent.
        /// </summary>
        private Queue<object> _PendingTransactions = new Queue<object>();
        private bool _KeepAliveDuringHandshaking = false;
        private bool _SwitchRoleDuringHandShaking = false;

        /// <summary>
        /// Startup stamp used to identify FOX Protocol version 2
        /// </summary>
        [GUISupport("Information", "Fox 2 stamp", "Startup stamp used to identify FOX Protocol version 2")]
        public static long StartupStamp { get; private set; } = DateTime.UtcNow.Ticks;

        /// <summary>
        /// Keep-alive and role switching both stay off, so the handshake ends after probing and the
        /// service-list fetch.
        /// </summary>
        public Fox()
        {
        }
        /// <summary>
        /// keepalive only takes effect when the peer turns out to be Fox2, as _ActiveHandShake
        /// checks. switchRole asks the peer to become the requestor, so this side ends up as
        /// responder.
        /// </summary>
        public Fox(bool keepalive, bool switchRole)
        {
            _KeepAliveDuringHandshaking = keepalive;
            _SwitchRoleDuringHandShaking = switchRole;
        }

        /// <summary>
        /// Indicates whether a keep alive connection (in which the active side could request the passive side) is allowed or not
        /// </summary>
        [GUISupport("Settings", "Can keep alive as requestor", "Indicates whether a keep alive connection (in which the active side could request the passive side) is allowed or not")]
        public static bool CanKeepAliveAsRequestor
        {
            get
            {
                return _CanKeepAliveAsRequestor;
            }
            set
            {
                _CanKeepAliveAsRequestor = value;
                StoredStates.Set<Fox>("can-keep-alive-as-requestor", value);
            }
        }
        /// <summary>
        /// Indicates whether a keep alive connection (in which the passive side could request the active side) is allowed or not
        /// </summary>
        [GUISupport("Settings", "Can keep alive as responder", "Indicates whether a keep alive connection (in which the passive side could request the active side) is allowed or not")]
        public static bool CanKeepAliveAsResponder
        {
            get
            {
                return _CanKeepAliveAsResponder;
            }
            set
            {
                _CanKeepAliveAsResponder = value;
                StoredStates.Set<Fox>("can-keep-alive-as-responder", value);
            }
        }
        /// <summary>
        /// Waiting time, in miliseconds, before a connection is closed for buffered data to be flushed
        /// </summary>
        [GUISupport("Settings", "Connection close timeout", "Waiting time, in miliseconds, before a connection is closed for buffered data to be flushed")]
        public static int ConnectionCloseTimeout
        {
            get
            {
                return _ConnectionCloseTimeout;
            }
            set
            {
                _ConnectionCloseTimeout = value;
                StoredStates.Set<Fox>("connection-close-timeout", value);
            }
        }
        /// <summary>
        /// Builds a new table on each read from every registered service that is an
        /// INetworkServiceHandler, mapping its Name and AlternativeNames to its ID. Any name that
        /// occurs more than once, even twice within one service, is dropped entirely. For example,
        /// service 5 named "a" with alias "x" and service 7 named "b" with alias "x" give
        /// {"a":5,"b":7}.
        /// </summary>
        public static Dictionary<string, int> ServiceLookup
        {
            get
            {
                Dictionary<string, int> serviceLookup = new Dictionary<string, int>();

                Service[] services = Services.All;
                HashSet<string> duplicateList = new HashSet<string>();
                for (int i = 0; i < services.Length; i++)
                {
                    if (!services[i].Is<INetworkServiceHandler>())
                        continue;

                    List<string> names = new List<string>() { services[i].Name };
                    names.AddRange(services[i].AlternativeNames);
                    foreach (string name in names)
                    {
                        // A name that is already in duplicateList stays out on every later hit
                        // too. With three services sharing "x", the second removes it and the
                        // third lands in the else branch.
                        if (!serviceLookup.ContainsKey(name) && !duplicateList.Contains(name))
                        {
                            serviceLookup[name] = services[i].ID;
                        }
                        else
                        {
                            // If the service is in the duplicate list, there is a conflict. Service name or alternative name conflict, we can't map back.
                            duplicateList.Add(name);
                            serviceLookup.Remove(name);
                        }
                    }
                }

                return serviceLookup;
            }
        }

        /// <summary>
        /// The static event fires for keep-alive outcomes on every instance, and KeepAliveCompleted
        /// below fires only for this one. Both are raised through Parallel.Start, and exceptions
        /// from handlers are swallowed so that one failing handler cannot block the other.
        /// </summary>
        public static event EventHandler<FoxKeepAliveEventArgs> InstanceKeepAliveCompleted;
        public event EventHandler<FoxKeepAliveEventArgs> KeepAliveCompleted;

        /// <summary>
        /// Ignores the connection argument and answers purely from this instance's _WorkingMode
        /// flags.
        /// </summary>
        public override bool IsRequestor(Connection connection)
        {
            return _Is(FoxModes.Requestor);
        }
        public override bool IsResponder(Connection connection)
        {
            return _Is(FoxModes.Responder);
        }

        public bool IsKeepAlive
        {
            get
            {
                return _Is(FoxModes.KeepAlive);
            }
        }

        /// <summary>
        /// An outgoing connection takes the mode cached for its endpoint. A new entry starts as
        /// Unknown with no service table, which makes _ActiveHandShake probe the version and fetch
        /// the list. An accepted connection, with no RemoteServer, always starts as a Fox2
        /// responder.
        /// </summary>
        public override void Initialize(Connection connection)
        {
            if (connection.RemoteServer != null)
            {
                string remoteEndPoint = connection.RemoteServer.ToString();
                lock (_ServerCooperationInfoCache)
                {
                    if (!_ServerCooperationInfoCache.ContainsKey(remoteEndPoint))
                        _ServerCooperationInfoCache[remoteEndPoint] = new FoxServerCooperationInfo() { CooperationMode = FoxModes.Unknown, ServiceLookup = null };

                    _ServerCooperationInfo = _ServerCooperationInfoCache[remoteEndPoint];
                }

                // The cache lock is released before this lock is taken. The mode is copied, so
                // later changes to the shared entry do not reach this instance until a handshake
                // writes both.
                lock (_ServerCooperationInfo)
                {
                    _WorkingMode = _ServerCooperationInfo.CooperationMode;
                }
            }
            else
            {
                _WorkingMode = FoxModes.Fox2 | FoxModes.Responder;
            }
        }

        public override bool Handshake(ConnectionMode mode, Connection connection, IncomingStream input, OutgoingStream output)
        {
            switch (mode)
            {
                case ConnectionMode.Active:
                    return _ActiveHandShake(connection, input, output);
                case ConnectionMode.Passive:
                    return _PassiveHandShake(connection, input, output);
                default:
                    return false;
            }

        }

        /// <summary>
        /// Runs on the side that received a protocol request. Every branch queues a response: the
        /// service table, a keep-alive answer, or UnrecognizedService for anything else.
        /// </summary>
        public override void ProcessProtocolRequest(Connection connection, ProtocolIncomingRequestMessage message)
        {
            switch ((FoxServices)message.State)
            {
                case FoxServices.ListServices:
                    connection.Queue(new ProtocolOutgoingResponseMessage(Convert(ServiceLookup), RequestResult.OK));
                    break;
                case FoxServices.KeepAliveAsResponder:
                    // If already in keep-alive mode, it only reports its current role and changes
                    // nothing.
                    if (IsKeepAlive)
                    {
                        connection.Queue(new ProtocolOutgoingResponseMessage(Convert(IsRequestor(connection)), RequestResult.OK));
                    }
                    else
                    {
                        if (CanKeepAliveAsResponder)
                            _WorkingMode |= FoxModes.KeepAlive;

                        connection.Queue(new ProtocolOutgoingResponseMessage(Convert(CanKeepAliveAsResponder), RequestResult.OK));

                        if (CanKeepAliveAsResponder)
                        {
                            // Accepting the peer's wish to become responder turns this side into a
                            // keep-alive Fox2 requestor. Because it now needs the peer's service
                            // table, it sends ListServices at once. ProcessProtocolResponse raises
                            // the success event when that reply arrives.
                            _WorkingMode = FoxModes.Fox2 | FoxModes.Requestor | FoxModes.KeepAlive;
                            _ServerCooperationInfo = new FoxServerCooperationInfo() { CooperationMode = _WorkingMode };
                            // If the ListServices request cannot be queued, the keep-alive is
                            // reported as failed and the connection is closed.
                            if (!connection.Queue(new ProtocolOutgoingRequestMessage(null, FoxServices.ListServices)))
                            {
                                Parallel.Start(() =>
                                {
                                    FoxKeepAliveEventArgs e = new FoxKeepAliveEventArgs(this, false);
                                    try { KeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                                    try { InstanceKeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                                });

                                connection.Close();
                            }
                        }
                    }
                    break;
                case FoxServices.KeepAliveAsRequestor:
                    if (IsKeepAlive)
                    {
                        connection.Queue(new ProtocolOutgoingResponseMessage(Convert(IsResponder(connection)), RequestResult.OK));
                    }
                    else
                    {
                        if (CanKeepAliveAsRequestor)
                            _WorkingMode |= FoxModes.KeepAlive;

                        connection.Queue(new ProtocolOutgoingResponseMessage(Convert(CanKeepAliveAsRequestor), RequestResult.OK));

                        if (CanKeepAliveAsRequestor)
                        {
                            // On this branch no role change is needed, so success is reported as
                            // soon as the response is queued.
                            Parallel.Start(() =>
                            {
                                FoxKeepAliveEventArgs e = new FoxKeepAliveEventArgs(this, true);
                                try { KeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                                try { InstanceKeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                            });
                        }
                    }
                    break;
                default:
                    connection.Queue(new ProtocolOutgoingResponseMessage(null, RequestResult.UnrecognizedService));
                    break;
            }
        }

        /// <summary>
        /// Runs on the requestor for each protocol response. First the response's stamp is compared
        /// with the cached one to detect a restart of the peer. Then ListServices data is stored.
        /// Finally, an error result that shows the peer does not speak this protocol resets the
        /// cached mode to Unknown, so the next handshake probes again.
        /// </summary>
        public override void ProcessProtocolResponse(Connection connection, ProtocolIncomingResponseMessage message)
        {
            FoxResponseInfo info = message.State as FoxResponseInfo;

            lock (_ServerCooperationInfo)
            {
                // Connection passive side restarted
                if (_ServerCooperationInfo.StartupStamp != info.Stamp && _ServerCooperationInfo.StartupStamp > 0)
                {
                    _ServerCooperationInfo.ServiceLookup = null;

                    // For keep alive connection, close this connection
                    if (IsKeepAlive)
                        connection.Close();
                }
            }

            if (info.Result == RequestResult.OK)
            {
                switch (info.Service)
                {
                    case FoxServices.ListServices:
                        lock (_ServerCooperationInfo)
                        {
                            _ServerCooperationInfo.StartupStamp = info.Stamp;
                            _ServerCooperationInfo.ServiceLookup = (Dictionary<string, int>)Convert(message.Data, typeof(Dictionary<string, int>));
                        }

                        // This completes the role switch started in ProcessProtocolRequest: the
                        // new requestor reports success only after it has received the peer's
                        // service table.
                        if (IsKeepAlive && IsRequestor(connection))
                        {
                            Parallel.Start(() =>
                            {
                                FoxKeepAliveEventArgs e = new FoxKeepAliveEventArgs(this, true);
                                try { KeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                                try { InstanceKeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                            });
                        }
                        break;
                }
            }
            else
            {
                // Any result other than OK ends a keep-alive connection. A one-shot connection is
                // closed later by FinishProceedMessage instead.
                if (IsKeepAlive)
                    connection.Close();
            }

            if (info.Result == RequestResult.UnrecognizedService || info.Result == RequestResult.MalformedRequestData)
            {
                lock (_ServerCooperationInfo)
                {
                    _ServerCooperationInfo.CooperationMode = FoxModes.Unknown;
                    _ServerCooperationInfo.ServiceLookup = null;
                }
            }
        }

        /// <summary>
        /// When both role flags are set, requests are read first. When neither is set, the stream
        /// cannot be interpreted and ProtocolViolationException is thrown.
        /// </summary>
        public override IncomingMessage ReadMessage(Connection connection, IncomingStream input)
        {
            if (_Is(FoxModes.Responder))
                return _ReadRequest(connection, input);

            if (_Is(FoxModes.Requestor))
                return _ReadResponse(connection, input);

            throw new ProtocolViolationException();
        }

        /// <summary>
        /// Returns false when a Shark request cannot be sent yet. That happens when an earlier
        /// request is still unanswered, or when a one-shot connection that has already carried a
        /// request fails to reconnect. Other message kinds skip these checks.
        /// </summary>
        public override bool WriteMessage(OutgoingMessage message, Connection connection, OutgoingStream output)
        {
            if (message is SharkOutgoingRequestMessage)
            {
                if (connection.NumberOfSentRequests > connection.NumberOfReceivedResponses)
                    return false;

                if (!IsKeepAlive)
                {
                    // A connection that is not kept alive carries a single exchange and is closed
                    // afterwards (see FinishProceedMessage). Every request after the first
                    // therefore needs a fresh connection.
                    if (connection.NumberOfSentRequests > 0)
                    {
                        if (!connection.Reconnect())
                            return false;
                    }
                }
            }
            // Only these four flags select the writer, so any other bits in Type are ignored. A
            // combination outside the four cases throws.
            switch (message.Type & (MessageTypes.SharkMessage | MessageTypes.ProtocolMessage | MessageTypes.Request | MessageTypes.Response))
            {
                case MessageTypes.ProtocolMessage | MessageTypes.Request:
                    _WriteRequest(message as ProtocolOutgoingRequestMessage, connection, output);
                    break;
                case MessageTypes.SharkMessage | MessageTypes.Request:
                    _WriteRequest(message as SharkOutgoingRequestMessage, connection, output);
                    break;
                case MessageTypes.ProtocolMessage | MessageTypes.Response:
                    _WriteResponse(message as ProtocolOutgoingResponseMessage, connection, output);
                    break;
                case MessageTypes.SharkMessage | MessageTypes.Response:
                    _WriteResponse(message as SharkOutgoingResponseMessage, connection, output);
                    break;
                default:
                    throw new ProtocolViolationException();
            }
            return true;
        }

        /// <summary>
        /// Pings are only sent on keep-alive connections and reuse the Fox2 probe. The reply
        /// carries the peer's startup stamp, like the handshake probe.
        /// </summary>
        public override ProtocolOutgoingRequestMessage GeneratePingMessage()
        {
            return IsKeepAlive ? new ProtocolOutgoingRequestMessage(null, FoxServices.IsFox2Server) : null;
        }

        /// <summary>
        /// Returns null for any service that is not one of the two probes. IsPingMessage accepts
        /// exactly the same two.
        /// </summary>
        public override ProtocolOutgoingResponseMessage AnswerPingMessage(ProtocolIncomingRequestMessage message)
        {
            switch ((FoxServices)message.State)
            {
                case FoxServices.IsFox2Server:
                    return new ProtocolOutgoingResponseMessage(Convert(StartupStamp), RequestResult.OK);
                case FoxServices.IsFox1Server:
                    return new ProtocolOutgoingResponseMessage(Convert(Signature), RequestResult.OK);
            }

            return null;
        }

        public override bool IsPingMessage(ProtocolIncomingRequestMessage message)
        {
            return ((FoxServices)message.State == FoxServices.IsFox2Server || (FoxServices)message.State == FoxServices.IsFox1Server);
        }

        public override ProtocolOutgoingRequestMessage GenerateCloseMessage()
        {
            return IsKeepAlive ? new ProtocolOutgoingRequestMessage(null, FoxServices.Close) : null;
        }

        public override bool IsCloseMessage(ProtocolIncomingRequestMessage message)
        {
            return ((FoxServices)message.State == FoxServices.Close);
        }

        /// <summary>
        /// A keep-alive connection can be closed at any time. A one-shot connection can be closed
        /// only when it has no pending requests.
        /// </summary>
        public override bool IsClosable(Connection connection)
        {
            return (IsKeepAlive || connection.NumberOfPendingRequests == 0);
        }

        /// <summary>
        /// The requestor closes immediately once it has received its response. The responder closes
        /// after sending, waiting ConnectionCloseTimeout so the buffered response can be flushed.
        /// </summary>
        public override void FinishProceedMessage(Data.Message message, Connection connection)
        {
            // For non keep-alive connection, close the connection as soon as a response being replyed/received
            if (!IsKeepAlive)
            {
                switch (_WorkingMode & (FoxModes.Responder | FoxModes.Requestor))
                {
                    case FoxModes.Requestor:
                        if (message is IncomingResponseMessage)
                            connection.Close();
                        break;
                    case FoxModes.Responder:
                        if (message is OutgoingResponseMessage)
                            connection.Close(ConnectionCloseTimeout);
                        break;
                }
            }
        }

        /// <summary>
        /// True only when every flag in modes is set. For example, with Fox2|Requestor,
        /// _Is(Requestor) is true and _Is(Requestor|KeepAlive) is false.
        /// </summary>
        private bool _Is(FoxModes modes)
        {
            return (_WorkingMode & modes) == modes;
        }

        #region Read/Write
        /// <summary>
        /// Response layout: a result byte, an Int64 data length (-1 means no data), the data bytes,
        /// and then an Int64 stamp that is read only in Fox2 mode.
        /// </summary>
        private IncomingResponseMessage _ReadResponse(Connection connection, IncomingStream stream)
        {
            using (BinaryReader br = new BinaryReader(stream))
            {
                byte state = br.ReadByte();
                // A leading byte 11 is skipped and the next byte is taken as the result.
                // _ReadRequest writes this same byte back when a request carries type 3.
                if (state == 11)
                {
                    state = br.ReadByte();
                }

                long length = br.ReadInt64();

                DataStream data = null;
                if (length > -1)
                {
                    data = new DataStream();
                    // Exactly length bytes are copied into a separate buffer, bounded by the
                    // connection's idle timeout. The buffer is rewound so consumers read it from
                    // the start.
                    stream.CopyTo(data, length, connection.IdleTimeout);

                    data.Seek(0, SeekOrigin.Begin);
                }

                long stamp = 0;
                if (_Is(FoxModes.Fox2))
                {
                    stamp = br.ReadInt64();
                }

                object pendingState;
                lock (_PendingTransactions)
                {
                    // Queue.Dequeue throws if a response arrives while nothing is pending. The
                    // dequeued entry's type decides whether a Shark or a protocol response is
                    // built.
                    pendingState = _PendingTransactions.Dequeue();
                }

                if (pendingState is ulong)
                {
                    return new SharkIncomingResponseMessage((ulong)pendingState, (RequestResult)state, data);
                }
                else
                {
                    return new ProtocolIncomingResponseMessage(data, new FoxResponseInfo() { Result = (RequestResult)state, Service = (FoxServices)pendingState, Stamp = stamp });
                }
            }
        }

        /// <summary>
        /// Request layout: an Int32 service ID, a type byte, an Int64 data length (-1 for none),
        /// and then the data.
        /// </summary>
        private IncomingRequestMessage _ReadRequest(Connection connection, IncomingStream stream)
        {
            using (BinaryReader br = new BinaryReader(stream))
            {
                int service = br.ReadInt32();
                byte state = br.ReadByte();
                long length = br.ReadInt64();

                DataStream data = null;
                if (length > -1L)
                {
                    data = new DataStream();
                    stream.CopyTo(data, length, connection.IdleTimeout);

                    data.Seek(0, SeekOrigin.Begin);
                }

                if (state == 3)
                {
                    // For type 3 a single byte 11 is written back to the sender as soon as the
                    // output is accessible, before the request is processed.
                    connection.WriteWhenAccessible(output =>
                    {
                        output.WriteByte(11);
                    });
                }

                switch ((FoxRequestType)state)
                {
                    case FoxRequestType.Fox1SharkRequest:
                        // Both Shark request versions are parsed the same way, with transaction ID
                        // 1. The service ID is mapped back to a local service name, and an unknown
                        // ID gives an empty name.
                        return new SharkIncomingRequestMessage(1UL, Services.Get(service)?.Name ?? "", data, null);
                    case FoxRequestType.Fox2SharkRequest:
                        return new SharkIncomingRequestMessage(1UL, Services.Get(service)?.Name ?? "", data, null);
                    case FoxRequestType.FoxRequest:
                        // For protocol requests the raw service number becomes the FoxServices
                        // value that ProcessProtocolRequest and the ping/close checks switch on.
                        return new ProtocolIncomingRequestMessage(data, (FoxServices)service);
                    default:
                        throw new ProtocolViolationException();
                }
            }
        }

        /// <summary>
        /// The response's State holds the RequestResult, which is written as a single byte. The
        /// length, the data and the startup stamp follow in the layout that _ReadResponse expects.
        /// </summary>
        private void _WriteResponse(ProtocolOutgoingResponseMessage message, Connection connection, OutgoingStream stream)
        {
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write((byte)(RequestResult)message.State);

                if (message.Data != null)
                {
                    bw.Write(message.Data.Length);
                    message.Data.Seek(0, SeekOrigin.Begin);

                    message.Data.CopyTo(stream, message.Data.Length, connection.IdleTimeout);
                }
                else
                {
                    bw.Write(-1L);
                }

                // As response, send startup timestamps with it
                bw.Write(Fox.StartupStamp);
            }
        }

        private void _WriteResponse(SharkOutgoingResponseMessage message, Connection connection, OutgoingStream stream)
        {
            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write((byte)message.Result);

                if (message.Data != null)
                {
                    bw.Write(message.Data.Length);
                    message.Data.Seek(0, SeekOrigin.Begin);

                    message.Data.CopyTo(stream, message.Data.Length, connection.IdleTimeout);
                }
                else
                {
                    bw.Write(-1L);
                }

                // As response, send startup timestamps with it
                bw.Write(Fox.StartupStamp);
            }
        }

        /// <summary>
        /// The service is queued before any bytes are written, so the entry is already there when
        /// its response is read. The type byte written is always 1.
        /// </summary>
        private void _WriteRequest(ProtocolOutgoingRequestMessage message, Connection connection, OutgoingStream stream)
        {
            lock (_PendingTransactions)
                _PendingTransactions.Enqueue(message.State);

            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write((int)(FoxServices)message.State);
                bw.Write((byte)1);

                if (message.Data != null)
                {
                    bw.Write(message.Data.Length);
                    message.Data.Seek(0, SeekOrigin.Begin);

                    message.Data.CopyTo(stream, message.Data.Length, connection.IdleTimeout);
                }
                else
                {
                    bw.Write(-1L);
                }
            }
        }

        /// <summary>
        /// Translates the service name into the peer's numeric ID using the cached ServiceLookup,
        /// filled by _GetServiceList or a ListServices response. A missing table or name gives 0.
        /// </summary>
        private void _WriteRequest(SharkOutgoingRequestMessage message, Connection connection, OutgoingStream stream)
        {
            int serviceID;
            lock (_ServerCooperationInfo)
            {
                serviceID = _ServerCooperationInfo.ServiceLookup?.ContainsKey(message.ServiceName) ?? false ? _ServerCooperationInfo.ServiceLookup[message.ServiceName] : 0;
            }

            if (serviceID == 0)
            {
                // An unknown service fails locally with UnrecognizedService, and nothing is
                // written to the stream or queued in _PendingTransactions.
                connection.Queue(new SharkIncomingResponseMessage(message.TransactionID, RequestResult.UnrecognizedService, null));
                return;
            }

            lock (_PendingTransactions)
                _PendingTransactions.Enqueue(message.TransactionID);

            using (BinaryWriter bw = new BinaryWriter(stream))
            {
                bw.Write(serviceID);
                // The type byte follows the mode learned during the handshake. The data length and
                // body come next, in the same form as protocol requests.
                bw.Write(_Is(FoxModes.Fox2) ? (byte)FoxRequestType.Fox2SharkRequest : (byte)FoxRequestType.Fox1SharkRequest);


                if (message.Data != null)
                {
                    bw.Write(message.Data.Length);
                    message.Data.Seek(0, SeekOrigin.Begin);
                    message.Data.CopyTo(stream, message.Data.Length, connection.IdleTimeout);
                }
                else
                {
                    bw.Write(-1L);
                }
            }
        }
        #endregion

        #region Handshaking
        /// <summary>
        /// Runs with the cache entry locked, so two connections to the same endpoint cannot probe
        /// or fetch at the same time.
        /// </summary>
        private bool _ActiveHandShake(Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            lock (_ServerCooperationInfo)
            {
                // With a known mode, no probing is done. With Unknown, a Fox2 probe is sent on the
                // current connection. If that fails, a Fox1 probe follows on a fresh connection.
                bool success = !(_WorkingMode == FoxModes.Unknown && !_IsFox2Server(false, connection, inStream, outStream)) || _IsFox1Server(true, connection, inStream, outStream);

                // Get services supported from other side for the precreated/existing connection.
                if (success && _ServerCooperationInfo.ServiceLookup == null)
                    success = _GetServiceList(true, connection, inStream, outStream) && connection.Reconnect();

                // switching to keep alive mode during handshaking.
                if (success && _Is(FoxModes.Fox2) && _KeepAliveDuringHandshaking)
                    success = _DoKeepAlive(connection, inStream, outStream);

                return success;
            }
        }

        /// <summary>
        /// Sends the keep-alive request and waits for its answer on the same streams. If the
        /// response has an OK result and carries true, the mode becomes keep-alive Fox2 with the
        /// requested role. A false answer raises a failure event. A result other than OK returns
        /// false without any event.
        /// </summary>
        private bool _DoKeepAlive(Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            // When switching roles, the request asks the peer to take the requestor role, and the
            // instance hash code string is sent as data.
            _WriteRequest(_SwitchRoleDuringHandShaking ? new ProtocolOutgoingRequestMessage(Convert(GetHashCode().ToString()), FoxServices.KeepAliveAsResponder) : new ProtocolOutgoingRequestMessage(null, FoxServices.KeepAliveAsRequestor), connection, outStream);
            
            IncomingResponseMessage response = _ReadResponse(connection, inStream);
            FoxResponseInfo info = response.State as FoxResponseInfo;

            if (info.Result == RequestResult.OK)
            {
                if ((bool)Convert(response.Data, typeof(bool)))
                {
                    // Keep alive success
                    _WorkingMode = (_SwitchRoleDuringHandShaking ? FoxModes.Responder : FoxModes.Requestor) | FoxModes.KeepAlive | FoxModes.Fox2;

                    Parallel.Start(() =>
                    {
                        FoxKeepAliveEventArgs e = new FoxKeepAliveEventArgs(this, true);
                        try { KeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                        try { InstanceKeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                    });

                    return true;
                }
                else
                {
                    Parallel.Start(() =>
                    {
                        FoxKeepAliveEventArgs e = new FoxKeepAliveEventArgs(this, false);
                        try { KeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                        try { InstanceKeepAliveCompleted?.Invoke(this, e); } catch (Exception) { }
                    });
                }
            }

            return false;
        }

        /// <summary>
        /// A match also writes the mode into the shared cache entry, so later connections to this
        /// endpoint skip probing.
        /// </summary>
        private bool _IsFox1Server(bool reconnect, Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            if (reconnect && !connection.Reconnect())
                return false;

            _WriteRequest(new ProtocolOutgoingRequestMessage(null, FoxServices.IsFox1Server), connection, outStream);

            IncomingResponseMessage response = _ReadResponse(connection, inStream);
            if ((response.State as FoxResponseInfo).Result == RequestResult.OK)
            {
                string signature = Convert(response.Data, typeof(string)) as string;

                if (signature == Signature)
                {
                    _WorkingMode = _ServerCooperationInfo.CooperationMode = FoxModes.Fox1 | FoxModes.Requestor;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any OK answer counts as Fox2. If the returned stamp differs from the cached one, the
        /// peer has restarted or is new, so its service table is cleared to force a new fetch.
        /// </summary>
        private bool _IsFox2Server(bool reconnect, Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            if (reconnect && !connection.Reconnect())
                return false;

            _WriteRequest(new ProtocolOutgoingRequestMessage(null, FoxServices.IsFox2Server), connection, outStream);

            IncomingResponseMessage response = _ReadResponse(connection, inStream);
            if ((response.State as FoxResponseInfo).Result == RequestResult.OK)
            {
                long startupStamp = (long)Convert(response.Data, typeof(long));
                if (startupStamp != _ServerCooperationInfo.StartupStamp)
                {
                    _ServerCooperationInfo.ServiceLookup = null;
                    _ServerCooperationInfo.StartupStamp = startupStamp;
                }

                _WorkingMode = _ServerCooperationInfo.CooperationMode = FoxModes.Fox2 | FoxModes.Requestor;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Locks the cache entry even though _ActiveHandShake already holds it. Monitor locks are
        /// re-entrant, so this does not block.
        /// </summary>
        private bool _GetServiceList(bool reconnect, Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            if (reconnect && !connection.Reconnect())
                return false;

            _WriteRequest(new ProtocolOutgoingRequestMessage(null, FoxServices.ListServices), connection, outStream);

            IncomingResponseMessage response = _ReadResponse(connection, inStream);
            if ((response.State as FoxResponseInfo).Result == RequestResult.OK)
            {
                lock (_ServerCooperationInfo)
                {
                    _ServerCooperationInfo.ServiceLookup = Convert(response.Data, typeof(Dictionary<string, int>)) as Dictionary<string, int>;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The passive side does no probing of its own. It reads the first request and hands it to
        /// the connection's queue, and succeeds only if queuing does.
        /// </summary>
        private bool _PassiveHandShake(Connection connection, IncomingStream inStream, OutgoingStream outStream)
        {
            IncomingRequestMessage request = _ReadRequest(connection, inStream);
            return connection.Queue(request);
        }
        #endregion
    }
}
