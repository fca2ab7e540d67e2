/*
 * Manages one TCP link between two peers. The link is opened actively through Open or passively
 * through Handle, goes through a protocol handshake, and then moves messages through queues that
 * background worker loops drain. Queue routes incoming messages to _BeginProcess, which hands each
 * one to _EndProcess for dispatch to protocol handlers, local services or waiting request states,
 * and routes outgoing messages to _Write, while _Read fills the incoming queue from the stream.
 * RequestAsync gives each request a transaction id and keeps its ServiceRequestState until the
 * response with that id arrives. Closing takes two steps: Close or _BeginClose marks the state
 * Closing, and the periodic _Check calls _EndClose once only checking remains active. Three locks
 * guard state changes, reads and writes.
 */
using Shark.Components;
using Shark.IO;
using Shark.Net.Data;
using Shark.Net.Protocols;
using Shark.Runtime;
using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Shark.Net
{
    /// <summary>
    /// Abstract base whose internal constructor binds it to a NetworkProtocol. The protocol decides
    /// handshakes, message framing, pings and which worker loops are needed. A connection moves
    /// from Closed to Starting (active open only), then Initializing, Handshaking, Active, Closing,
    /// and back to Closed. Because _EndClose resets the per-session state, the same object can be
    /// opened again afterwards.
    /// </summary>
    public abstract class Connection : IDisposable
    {
        /// <summary>
        /// Socket of the current session. Reconnect replaces it, and it is set to null only when
        /// _EndOpen fails; _EndClose closes it but leaves the reference in place.
        /// </summary>
        private Socket _Socket;
        /// <summary>
        /// NetworkStream over _Socket that every IncomingStream and OutgoingStream wraps. _Check
        /// also reads from it directly during a close grace period.
        /// </summary>
        private NetworkStream _Stream;
        /// <summary>
        /// Holds the wrapper created most recently by a handshake or read pass. Each pass builds a
        /// new one and disposes it when its using block ends, and Reconnect resets whichever
        /// instance was stored last.
        /// </summary>
        private IncomingStream _IncomingStream;
        /// <summary>
        /// Holds the wrapper created most recently by a handshake, write pass or close message.
        /// Each use builds a new one inside a using block, and Reconnect resets whichever instance
        /// was stored last.
        /// </summary>
        private OutgoingStream _OutgoingStream;
        /// <summary>
        /// Messages waiting to be sent. _Write peeks at the head and removes it only after the
        /// protocol reports it fully written, so messages leave in the order they were queued.
        /// </summary>
        private Queue<OutgoingMessage> _OutgoingMsgQueue = new Queue<OutgoingMessage>();
        /// <summary>
        /// Messages read from the stream that wait for _BeginProcess to take them one per pass.
        /// </summary>
        private Queue<IncomingMessage> _IncomingMsgQueue = new Queue<IncomingMessage>();
        /// <summary>
        /// Actions from WriteWhenAccessible. A write pass runs one of them instead of writing a
        /// message.
        /// </summary>
        private Queue<Action<OutgoingStream>> _OutgoingActionQueue = new Queue<Action<OutgoingStream>>();
        /// <summary>
        /// Actions from ReadWhenAccessible. A read pass runs one of them instead of reading a
        /// message.
        /// </summary>
        private Queue<Action<IncomingStream>> _IncomingActionQueue = new Queue<Action<IncomingStream>>();
        /// <summary>
        /// Requests that are queued or sent and still waiting for a response, keyed by transaction
        /// id. The dictionary is also the lock that guards _NextTransactionID.
        /// </summary>
        private Dictionary<ulong, ServiceRequestState> _ExecutingRequestStates = new Dictionary<ulong, ServiceRequestState>();
        private ConnectionState _State = ConnectionState.Closed;
        /// <summary>
        /// Next transaction id to hand out. It starts at 1 and is reset to 1 by _EndClose.
        /// </summary>
        private ulong _NextTransactionID = 1ul;
        /// <summary>
        /// Deadline of the close grace period set by Close. When it is null, _Check tears down at
        /// its next run without waiting for the peer.
        /// </summary>
        private DateTime? _IsRequestingToCloseAtTimeUtc = null;
        /// <summary>
        /// First reason recorded for the current close; later reasons do not replace it. It is
        /// reported in the Closed event args and reset to Unknown afterwards.
        /// </summary>
        private ConnectionCloseReason _CloseReason = ConnectionCloseReason.Unknown;
        /// <summary>
        /// Controls whether _EndClose sends the protocol's close message. It is cleared when the
        /// peer requested the close, and set back to true after each teardown.
        /// </summary>
        private bool _NotifyOnClosing = true;
        /// <summary>
        /// Held for state transitions, the ActiveOperations flags and NumberOfProcessingMessages.
        /// Queue, the open and close paths and every worker's rescheduling step take it.
        /// </summary>
        private object _OpLock = new object();
        /// <summary>
        /// Held for a whole read pass so only one reader uses the stream. _EndClose and Reconnect
        /// also take it so no read overlaps a change of socket or stream.
        /// </summary>
        private object _RdLock = new object();
        /// <summary>
        /// Held for a whole write pass so only one writer uses the stream. _EndClose and Reconnect
        /// also take it so no write overlaps a change of socket or stream.
        /// </summary>
        private object _WrLock = new object();
        /// <summary>
        /// Messages queued while the state is Handshaking. After a successful handshake, _EndOpen
        /// replays them through Queue in arrival order.
        /// </summary>
        private Queue<Message> _QueuedDuringHandShaking = new Queue<Message>();

        /// <summary>
        /// Static events fire for every instance. InstanceConstructed, InstanceOpened and
        /// InstanceClosed are queued through Parallel.Queue rather than raised inline, while
        /// InstanceDestroyed is raised directly from the finalizer.
        /// </summary>
        public static event EventHandler<ConnectionEventArgs> InstanceConstructed;
        public static event EventHandler<ConnectionEventArgs> InstanceOpened;
        public static event EventHandler<ConnectionClosedEventArgs> InstanceClosed;
        public static event EventHandler<ConnectionClosedEventArgs> InstanceDestroyed;
        /// <summary>
        /// Opened and Closed are raised synchronously while the connection's locks are held, and
        /// exceptions from their handlers are swallowed. ErrorDetected is queued through
        /// Parallel.Queue.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> Opened;
        public event EventHandler<ConnectionClosedEventArgs> Closed;
        public event EventHandler<ConnectionClosedEventArgs> Destroyed;
        public event EventHandler<ConnectionErrorDetectedEventArgs> ErrorDetected;
        /// <summary>
        /// Raised synchronously by the State setter, so handlers run on the thread that changed the
        /// state and inside whatever locks that thread holds.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        #region Properties
        /// <summary>
        /// Bit flags for the scheduled worker loops. A loop's flag is set when the loop is first
        /// enqueued and cleared when it stops rescheduling itself. _Check starts the teardown only
        /// when Checking is the sole flag left.
        /// </summary>
        public ConnectionOperations ActiveOperations { get; private set; } = ConnectionOperations.None;
        /// <summary>
        /// Per-session counters. Received counts messages accepted into the incoming queue, Waiting
        /// counts those still in it, Pending counts outgoing messages not yet fully written, and
        /// Sent counts those written. _EndClose sets all of them to 0.
        /// </summary>
        public int NumberOfReceivedRequests { get; private set; } = 0;
        public int NumberOfPendingRequests { get; private set; } = 0;
        public int NumberOfWaitingRequests { get; private set; } = 0;
        public int NumberOfSentRequests { get; private set; } = 0;
        public int NumberOfReceivedResponses { get; private set; } = 0;
        public int NumberOfPendingResponses { get; private set; } = 0;
        public int NumberOfWaitingResponses { get; private set; } = 0;
        public int NumberOfSentResponses { get; private set; } = 0;
        /// <summary>
        /// Counts messages handed to a processor task that have not finished yet. _Check delays the
        /// teardown until it drops to 0.
        /// </summary>
        public int NumberOfProcessingMessages { get; private set; } = 0;
        /// <summary>
        /// Updated by the callback given to each IncomingStream. It starts at construction time and
        /// is reset when an open succeeds.
        /// </summary>
        public DateTime LastIncomingUtc { get; private set; } = DateTime.UtcNow;
        /// <summary>
        /// Updated by the callback given to each OutgoingStream. It starts at construction time and
        /// is reset when an open succeeds.
        /// </summary>
        public DateTime LastOutgoingUtc { get; private set; } = DateTime.UtcNow;
        /// <summary>
        /// Active for links made by Open and Passive for sockets given to Handle. It is Unknown
        /// while closed.
        /// </summary>
        public ConnectionMode Mode { get; private set; } = ConnectionMode.Unknown;
        /// <summary>
        /// Remote address of the socket, taken when _EndOpen runs; null while closed.
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; } = null;
        /// <summary>
        /// Server that Open dialed; _EndOpen stores null for passive links. RequestAsync reopens to
        /// this server when the connection is closed, and Reconnect requires it. The public setter
        /// allows it to be set before any open.
        /// </summary>
        public IPEndPoint RemoteServer { get; set; } = null;
        /// <summary>
        /// Set once in the constructor and never null after construction.
        /// </summary>
        public NetworkProtocol Protocol { get; private set; }

        /// <summary>
        /// The setter raises StateChanged only when the value actually changes, and only after the
        /// field holds the new value. The event args carry the old and new states.
        /// </summary>
        public ConnectionState State
        {
            get => _State;
            private set
            {
                if (value != _State)
                {
                    ConnectionStateChangedEventArgs e = new ConnectionStateChangedEventArgs(_State, value);
                    _State = value;

                    StateChanged?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// Time since the last activity in either direction.
        /// </summary>
        public TimeSpan IdleTime
        {
            get => DateTime.UtcNow - LastActiveUtc;
        }
        /// <summary>
        /// The later of the last incoming and last outgoing times.
        /// </summary>
        public DateTime LastActiveUtc
        {
            get => LastIncomingUtc > LastOutgoingUtc ? LastIncomingUtc : LastOutgoingUtc;
        }
        public TimeSpan IncomingIdleTime
        {
            get => DateTime.UtcNow - LastIncomingUtc;
        }
        public TimeSpan OutgoingIdleTime
        {
            get => DateTime.UtcNow - LastOutgoingUtc;
        }
        /// <summary>
        /// True once the connection has been idle longer than IdleTimeout milliseconds. With the
        /// default 30000 ms and the last activity 31 s ago, it is true.
        /// </summary>
        public bool IsTimeout
        {
            get => (DateTime.UtcNow - (LastIncomingUtc > LastOutgoingUtc ? LastIncomingUtc : LastOutgoingUtc)).TotalMilliseconds > IdleTimeout;
        }
        /// <summary>
        /// Time in milliseconds used as the connect wait in Open and Reconnect, the socket send and
        /// receive timeout, the incoming stream timeout and the response copy timeout. It also
        /// drives _Check: a ping is sent after half of it idle and the link is closed after all of
        /// it.
        /// </summary>
        public int IdleTimeout { get; set; } = 30000;

        #endregion
        #region Construct & Destruct
        /// <summary>
        /// Only marks an Active connection for closing; the teardown happens at the next _Check. In
        /// any other state the call has no effect.
        /// </summary>
        public void Dispose()
        {
            _BeginClose(ConnectionCloseReason.Disposed);
        }

        /// <summary>
        /// Throws when protocol is null. The InstanceConstructed event is queued, so its handlers
        /// run after the constructor has returned rather than inside it.
        /// </summary>
        internal Connection(NetworkProtocol protocol)
        {
            if (protocol == null) throw new ArgumentNullException(nameof(protocol));

            Protocol = protocol;

            Log.Write(this, LogType.Debug, "A connection is constructed", $"Connection: {this}");
            Parallel.Queue(() =>
            {
                InstanceConstructed?.Invoke(this, new ConnectionEventArgs(this));
            });
        }
        /// <summary>
        /// If the connection was not closed, the finalizer runs the full teardown directly. It then
        /// raises both destroy events and swallows handler exceptions, because an exception
        /// escaping a finalizer ends the process.
        /// </summary>
        ~Connection()
        {
            if (State != ConnectionState.Closed) _EndClose();

            ConnectionClosedEventArgs e = new ConnectionClosedEventArgs(ConnectionCloseReason.Destroying);
            try
            {
                Destroyed?.Invoke(this, e);
            }
            catch (Exception) { }
            try
            {
                InstanceDestroyed?.Invoke(this, e);
            }
            catch (Exception) { }

            Log.Write(this, LogType.Debug, "A connection is destroyed", $"Connection: {this}");
        }
        #endregion
        #region Overridings
        /// <summary>
        /// Prints the hash code followed by mode, state and remote endpoint, for example "#42
        /// [Unknown|Closed|n/a]" for a connection that has never opened. When Protocol is null,
        /// only the hash part is printed.
        /// </summary>
        public override string ToString()
        {
            NetworkProtocol protocol = Protocol;
            return $"#{GetHashCode()}{(protocol == null ? "" : $" [{Mode}|{State}|{(RemoteEndPoint == null ? "n/a" : RemoteEndPoint.ToString())}]")}";
        }
        #endregion
        #region Established

        /// <summary>
        /// Passive open for a socket accepted elsewhere. Returns true when this socket is, or
        /// becomes, the active link; returns false when the connection is busy or the open fails.
        /// </summary>
        internal bool Handle(Socket socket)
        {
            // A null socket throws rather than returning false.
            if (socket == null) throw new ArgumentNullException();

            lock (_OpLock)
            {
                // Starts as the decision to open and then holds the result of _EndOpen.
                bool nsucceed = false;
                // The open is finished in the finally block so a thread abort raised while
                // checking state cannot stop a started handshake halfway; the abort is raised
                // again afterwards.
                try
                {
                    // Handing the already active socket again counts as success; any other socket
                    // is refused while this connection is in use.
                    if (State == ConnectionState.Active) return (object)socket == _Socket;
                    // A Closed connection that still holds this same socket object refuses it,
                    // since _EndClose closes _Socket without clearing the reference. States such
                    // as Handshaking or Closing are refused as well.
                    if (State != ConnectionState.Closed || (object)socket == _Socket) return false;

                    nsucceed = true;
                }
                catch (ThreadAbortException)
                {
                    // On an abort the open is skipped; the finally block sees false and does not
                    // call _EndOpen.
                    nsucceed = false;
                }
                finally
                {
                    // _EndOpen takes _OpLock again. Monitor locks are reentrant on the same
                    // thread, so this does not deadlock.
                    if (nsucceed) nsucceed = _EndOpen(socket, null, ConnectionMode.Passive);

                    // Re-raises a pending abort that was held back while the finally block ran.
                    if (System.Threading.Thread.CurrentThread.ThreadState == System.Threading.ThreadState.AbortRequested) System.Threading.Thread.CurrentThread.Abort();
                }
                // Reports the result of _EndOpen, or false when the open was skipped.
                return nsucceed;
            }
        }

        #endregion
        #region Requestings

        /// <summary>
        /// Returns at once with a ServiceRequestState that completes when the response arrives or
        /// the request fails. Apart from a missing service name, failures are reported through the
        /// state rather than thrown. A callback, if given, is registered with the state together
        /// with state and onFailure.
        /// </summary>
        public ServiceRequestState RequestAsync<T>(string service, object data, ServiceRequestCallack<T> callback = null, object state = null, T onFailure = default)
        {
            // Both a null and an empty service name throw.
            if (string.IsNullOrEmpty(service)) throw new ArgumentNullException(nameof(service));

            ulong id;
            lock (_ExecutingRequestStates)
            {
                // The id is taken before conversion and before the state checks, so a request that
                // fails early still consumes an id.
                id = _NextTransactionID;
                // Transaction ids wrap back to 1 rather than 0, so 0 is never handed out; incoming
                // requests and responses with id 0 are rejected as invalid. The modulo by
                // ulong.MaxValue keeps the increment from overflowing.
                _NextTransactionID = Math.Max(1ul, (_NextTransactionID + 1ul) % ulong.MaxValue);
            }

            // The state records the expected type T. _EndProcess uses it to decide how to turn the
            // response data into a value.
            ServiceRequestState rstate = new ServiceRequestState(typeof(T));
            if (callback != null) rstate.RegisterCallback(callback, state, onFailure);

            DataStream bindata;
            // Set to true when the stream was built here from data. It is false when the caller
            // passed a DataStream to send as is.
            bool datamodified = false;
            // Any value that is not already a DataStream is serialized by the protocol.
            if (!(data is DataStream))
            {
                try
                {
                    bindata = Protocol.Convert(data);
                    datamodified = true;
                }
                catch (ThreadAbortException ex)
                {
                    // An abort during conversion completes the state as Aborted without queueing
                    // anything.
                    rstate.NotifyFailure(RequestResult.Aborted, ex);
                    return rstate;
                }
                catch (Exception ex)
                {
                    // Any other conversion failure marks the request as not transportable.
                    rstate.NotifyFailure(RequestResult.RequestIsNotTransportable, ex);
                    return rstate;
                }
            }
            else
            {
                bindata = data as DataStream;
            }

            // The message carries the id taken above. _Write uses that id to find the state again
            // once the bytes are sent.
            SharkOutgoingRequestMessage msg = new SharkOutgoingRequestMessage(id, service, bindata, datamodified, null);

            while (State == ConnectionState.Closing) System.Threading.Thread.CurrentThread.Join(Workers.TaskSleepInterval);
            // Callers wait while the connection is Closing so a request is neither queued into a
            // link that is being torn down nor counted as failed before a reopen can happen.
            lock (_OpLock)
            {
                // A closed connection with a known RemoteServer is reopened on demand, so a client
                // that dropped can recover on its next request.
                if (State == ConnectionState.Closed && RemoteServer != null) Open(RemoteServer);
                // Even after a reopen attempt, only an Active connection accepts requests. A
                // failed reopen therefore reports NotConnected.
                if (State != ConnectionState.Active)
                {
                    rstate.NotifyFailure(RequestResult.NotConnected, null);
                    return rstate;
                }
                // The protocol decides whether this side may send requests at all.
                if (!Protocol.IsRequestor(this))
                {
                    rstate.NotifyFailure(RequestResult.NotAllowed, null);
                    return rstate;
                }
                // The return value is fixed before the finally block runs. The caller gets rstate
                // while registration and queueing still happen inside the lock that guarantees the
                // state is Active.
                try
                {
                    return rstate;
                }
                finally
                {
                    lock (_ExecutingRequestStates)
                    {
                        // The state must be registered before queueing, because _Write looks it up
                        // by transaction id as soon as the message is sent.
                        _ExecutingRequestStates[msg.TransactionID] = rstate;
                    }

                    // With the state Active under _OpLock, Queue places the request straight into
                    // the outgoing queue and schedules a write pass if none is running.
                    Queue(msg);
                }
            }
        }
        /// <summary>
        /// Blocks by polling every TaskSleepInterval until the state completes. When the request
        /// does not succeed, response gets default(T), for example 0 for int, and the returned code
        /// says why.
        /// </summary>
        public RequestResult Request<T>(string service, object data, out T response)
        {
            // No callback is registered, so the result is read only from the state.
            ServiceRequestState state = RequestAsync<T>(service, data);
            while (!state.IsCompleted) System.Threading.Thread.CurrentThread.Join(Workers.TaskSleepInterval);
            response = state.IsSucceed ? (T)(object)state.Response : default(T);
            return state.Result;
        }
        /// <summary>
        /// Returns the converted response only when the result is OK; any other result, such as
        /// NotConnected, yields onFailure.
        /// </summary>
        public T Request<T>(string service, object data, T onFailure = default(T))
        {
            return Request<T>(service, data, out T response) == RequestResult.OK ? response : onFailure;
        }

        #endregion
        #region Config
        /// <summary>
        /// Builds an endpoint from address and port; a null address throws before any state
        /// changes.
        /// </summary>
        public bool Open(IPAddress address, int port)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            return Open(new IPEndPoint(address, port));
        }
        /// <summary>
        /// Active open that dials the endpoint, waits up to IdleTimeout, then hands the socket to
        /// _EndOpen for setup and handshake. Returns false on timeout, on a busy state or on any
        /// failure, leaving the state Closed.
        /// </summary>
        public bool Open(IPEndPoint serverEndPoint)
        {
            if (serverEndPoint == null) throw new ArgumentNullException();

            lock (_OpLock)
            {
                // Asking to open the server this connection already talks to returns true without
                // reconnecting; endpoints are compared by their text form.
                if (State == ConnectionState.Active && RemoteServer != null && RemoteServer.ToString() == serverEndPoint.ToString()) return true;
                // Any state other than Closed, such as a handshake or close in progress, refuses a
                // new open.
                if (State != ConnectionState.Closed || State == ConnectionState.Starting) return false;

                // Starting keeps a concurrent Handle or Open from claiming the connection while
                // the dial is in progress.
                State = ConnectionState.Starting;
                Log.Write(this, LogType.Debug, "Trying to establish a connection", "Operation: Opening", $"Target: {serverEndPoint}");
                TcpClient client = null;
                try
                {
                    client = new TcpClient();
                    // _BeginConnectCallback ends the connect on a callback thread and closes the
                    // client if the connect failed.
                    IAsyncResult result = client.BeginConnect(serverEndPoint.Address, serverEndPoint.Port, _BeginConnectCallback, client);
                    // Waits at most IdleTimeout milliseconds; a connect that has not finished by
                    // then is treated as timed out and the client is closed.
                    result.AsyncWaitHandle.WaitOne(IdleTimeout);
                    // A client that is still connecting after the wait, or that the callback has
                    // already closed, fails this check.
                    if (client.Client == null || !client.Connected)
                    {
                        Log.Write(this, LogType.Warning, "Connection is timed out", "Operation: Opening", $"Target: {serverEndPoint}");
                        client.Close();

                        State = ConnectionState.Closed;
                        return false;
                    }

                    // _EndOpen either makes the state Active or puts it back to Closed.
                    return _EndOpen(client.Client, serverEndPoint, ConnectionMode.Active);
                }
                catch (Exception)
                {
                    // Any exception from dialing is logged as a warning and reported as false, not
                    // rethrown.
                    Log.Write(this, LogType.Warning, "Could not establish a connection", "Operation: Opening", $"Target: {serverEndPoint}");
                    client?.Close();

                    State = ConnectionState.Closed;
                    return false;
                }
            }
        }
        /// <summary>
        /// Locks are taken in the order read, write, op so no reader or writer can use the stream
        /// while the socket is swapped; _EndClose takes them in the order op, read, write.
        /// </summary>
        public bool Reconnect()
        {
            lock (_RdLock)
            {
                lock (_WrLock)
                {
                    lock (_OpLock)
                    {
                        // Only an active or handshaking link to a known server can be reconnected;
                        // passive connections have no RemoteServer and always return false.
                        if (RemoteServer == null || (State != ConnectionState.Active && State != ConnectionState.Handshaking)) return false;
                        else
                        {
                            // The old link is shut before dialing again, so the peer sees the
                            // previous session end.
                            _Stream?.Close();
                            _Socket.Close();

                            // The dial uses the same IdleTimeout wait and callback as Open.
                            TcpClient client = new TcpClient();
                            IAsyncResult result = client.BeginConnect(RemoteServer.Address, RemoteServer.Port, _BeginConnectCallback, client);
                            result.AsyncWaitHandle.WaitOne(IdleTimeout);
                            if (client.Client == null || !client.Connected)
                            {
                                Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Connection is timed out", "Operation: Reconnecting");

                                // The first recorded close reason is kept; later failures do not
                                // overwrite it.
                                if (_CloseReason == ConnectionCloseReason.Unknown) _CloseReason = ConnectionCloseReason.ConnectionInterrupted;
                                // Only Closing is set here; _Check later finishes the close
                                // through _EndClose.
                                State = ConnectionState.Closing;
                                return false;
                            }

                            // Applies the same socket settings that _EndOpen applies to a fresh
                            // socket.
                            client.NoDelay = true;
                            client.ReceiveTimeout = client.SendTimeout = IdleTimeout;
                            // The state is not changed here and no handshake runs; the session
                            // continues on the new socket.
                            _Socket = client.Client;

                            try
                            {
                                // A failure to build the stream closes the new client and marks
                                // the connection Closing, just like a failed dial.
                                _Stream = new NetworkStream(_Socket);
                            }
                            catch (IOException)
                            {
                                Log.Write(this, LogType.Warning, "Connection is interrupted", "Operation: Reconnecting");

                                client.Close();

                                if (_CloseReason == ConnectionCloseReason.Unknown) _CloseReason = ConnectionCloseReason.ConnectionInterrupted;
                                State = ConnectionState.Closing;
                                return false;
                            }

                            // The existing stream wrappers are pointed at the new NetworkStream
                            // rather than recreated.
                            _IncomingStream?.Reset(_Stream);
                            _OutgoingStream?.Reset(_Stream);
                            return true;
                        }
                    }
                }
            }
        }

        #endregion
        #region Closings

        /// <summary>
        /// Closes with no grace period, so the teardown happens at the next check.
        /// </summary>
        public void Close()
        {
            Close(0);
        }
        /// <summary>
        /// The TimeSpan is cut to whole milliseconds, so 1.5 ms becomes 1. A negative span throws
        /// in the int overload.
        /// </summary>
        public void Close(TimeSpan timeout)
        {
            Close((int)timeout.TotalMilliseconds);
        }
        /// <summary>
        /// Timeout is the grace period in milliseconds during which _Check waits for the peer to
        /// close first; 0 closes at the next check.
        /// </summary>
        public void Close(int timeout)
        {
            // Negative values throw; 0 is allowed.
            if (timeout < 0) throw new ArgumentOutOfRangeException();

            lock (_OpLock)
            {
                // Only an active connection that the protocol allows to close moves to Closing;
                // otherwise the call does nothing.
                if (State == ConnectionState.Active && Protocol.IsClosable(this))
                {
                    if (_CloseReason == ConnectionCloseReason.Unknown) _CloseReason = ConnectionCloseReason.RequestedByApplication;
                    // With a timeout of 2000, _Check waits up to 2 s for data or end of stream
                    // from the peer before tearing down.
                    _IsRequestingToCloseAtTimeUtc = DateTime.UtcNow.AddMilliseconds(timeout);
                    State = ConnectionState.Closing;
                }
            }
        }

        /// <summary>
        /// Marks the connection for closing with no grace period; the actual teardown happens in
        /// _Check once no operation but Checking is active.
        /// </summary>
        private void _BeginClose(ConnectionCloseReason reason)
        {
            lock (_OpLock)
            {
                // Only an Active connection moves to Closing. After the first call, repeated calls
                // leave the state unchanged.
                if (State == ConnectionState.Active)
                {
                    if (_CloseReason == ConnectionCloseReason.Unknown) _CloseReason = reason;
                    // Any grace deadline set by Close is cleared, so an error close does not wait
                    // for the peer.
                    _IsRequestingToCloseAtTimeUtc = null;
                    State = ConnectionState.Closing;
                }
            }
        }
        /// <summary>
        /// Performs the teardown, holding all three locks so no read, write or state change runs at
        /// the same time.
        /// </summary>
        private void _EndClose()
        {
            lock (_OpLock)
            {
                lock (_RdLock)
                {
                    lock (_WrLock)
                    {
                        // The state is forced to Closing here, which also covers the finalizer
                        // calling this method from a state other than Closing.
                        State = ConnectionState.Closing;
                        // The close message is skipped when the remote side asked to close, so a
                        // close request is not echoed back.
                        if (_NotifyOnClosing)
                        {
                            try
                            {
                                ProtocolOutgoingRequestMessage msg = Protocol.GenerateCloseMessage();
                                if (msg != null)
                                {
                                    // A fresh OutgoingStream carries the close message and is
                                    // disposed right after. If writing fails, the error is
                                    // reported and the teardown continues.
                                    using (_OutgoingStream = new OutgoingStream(_Stream, () => LastOutgoingUtc = DateTime.UtcNow))
                                    {
                                        Protocol.WriteMessage(msg, this, _OutgoingStream);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Parallel.Queue(() =>
                                {
                                    ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e));
                                });
                            }
                        }

                        _Stream?.Close();
                        _Socket.Close();
                        // Messages still queued in either direction are dropped without being sent
                        // or processed.
                        _IncomingMsgQueue.Clear();
                        _OutgoingMsgQueue.Clear();

                        // Every request still waiting for a response fails with Aborted, so
                        // blocked callers of Request return.
                        foreach (var state in _ExecutingRequestStates) state.Value.NotifyFailure(RequestResult.Aborted, null);
                        _ExecutingRequestStates.Clear();
                        // Ids restart at 1 for the next session, since all outstanding ids were
                        // just dropped.
                        _NextTransactionID = 1ul;

                        // The action queues are cleared under their own locks, because
                        // WriteWhenAccessible and ReadWhenAccessible enqueue under those same
                        // locks without holding the others.
                        lock (_IncomingActionQueue)
                        {
                            _IncomingActionQueue.Clear();
                        }
                        lock (_OutgoingActionQueue)
                        {
                            _OutgoingActionQueue.Clear();
                        }

                        try
                        {
                            // Lets the protocol drop any per-connection data. A failure is logged
                            // and reported but does not stop the close.
                            Protocol.Release(this);
                        }
                        catch (Exception e)
                        {
                            if (!(e is ThreadAbortException))
                            {
                                Log.Write(this, LogType.Error, "Error detected", "Operation: Releasing", e.Message, e.StackTrace);
                                Parallel.Queue(() =>
                                {
                                    ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e));
                                });
                            }
                        }

                        // The reason is captured before it is reset to Unknown below.
                        ConnectionClosedEventArgs args = new ConnectionClosedEventArgs(_CloseReason);

                        // Counters and per-session state are reset only after Closed is set,
                        // leaving the object ready to open again.
                        State = ConnectionState.Closed;
                        _CloseReason = ConnectionCloseReason.Unknown;
                        _NotifyOnClosing = true;
                        Mode = ConnectionMode.Unknown;
                        RemoteEndPoint = null;
                        _IsRequestingToCloseAtTimeUtc = null;
                        NumberOfPendingRequests = NumberOfPendingResponses = NumberOfProcessingMessages = 0;
                        NumberOfReceivedRequests = NumberOfReceivedResponses = 0;
                        NumberOfSentRequests = NumberOfSentResponses = 0;
                        NumberOfWaitingRequests = NumberOfWaitingResponses = 0;

                        Log.Write(this, LogType.Debug, "Connection is closed");
                        try
                        {
                            // Closed is raised while all three locks are still held, and
                            // exceptions from its handlers are swallowed.
                            Closed?.Invoke(this, args);
                        }
                        catch (Exception) { }
                        // InstanceClosed is queued with the same args, so it sees the reason
                        // captured before the reset.
                        Parallel.Queue(() =>
                        {
                            InstanceClosed?.Invoke(this, args);
                        });
                    }
                }
            }
        }

        #endregion
        #region Queueings

        /// <summary>
        /// Messages queued during the handshake are held and replayed once the connection becomes
        /// active; in any other state except Active the message is refused.
        /// </summary>
        public bool Queue(Message message)
        {
            lock (_OpLock)
            {
                // A null message throws even though the lock is already held.
                if (message == null) throw new ArgumentNullException(nameof(message));

                // While Handshaking, the message is only held back; the type and counter checks
                // below run when _EndOpen replays it.
                if (State == ConnectionState.Handshaking)
                {
                    lock (_QueuedDuringHandShaking)
                    {
                        _QueuedDuringHandShaking.Enqueue(message);
                    }
                    return true;
                }
                // Closed, Starting, Initializing and Closing all refuse the message with false.
                if (State != ConnectionState.Active) return false;

                // The Incoming and Outgoing bits choose the queue; a message with neither or both
                // is ignored yet still returns true.
                switch (message.Type & (MessageTypes.Incoming | MessageTypes.Outgoing))
                {
                    case MessageTypes.Incoming:
                        {
                            lock (_IncomingMsgQueue)
                            {
                                switch (message.Type & (MessageTypes.Request | MessageTypes.Response))
                                {
                                    case MessageTypes.Request:
                                        // Received counts every accepted incoming request; Waiting
                                        // drops again when _BeginProcess takes the request off the
                                        // queue.
                                        NumberOfReceivedRequests++;
                                        NumberOfWaitingRequests++;
                                        break;
                                    case MessageTypes.Response:
                                        NumberOfReceivedResponses++;
                                        NumberOfWaitingResponses++;
                                        break;
                                    default:
                                        // An incoming message with neither the request bit nor the
                                        // response bit is refused and not queued.
                                        return false;
                                }

                                // The message is enqueued only after the counters are updated,
                                // under the same queue lock that _BeginProcess uses to dequeue.
                                _IncomingMsgQueue.Enqueue(message as IncomingMessage);
                                // At most one processing loop is scheduled at a time; the
                                // Processing flag keeps a second one from being enqueued.
                                if (Protocol.IsProcessingOperationNeeded(this) && (ActiveOperations & ConnectionOperations.Processing) == 0)
                                {
                                    ActiveOperations |= ConnectionOperations.Processing;
                                    // The processing loop runs on the processor workers, separate
                                    // from the IO workers that read and write.
                                    NetworkOperator.EnqueueProcessor(_BeginProcess);
                                }
                            }

                            break;
                        }
                    case MessageTypes.Outgoing:
                        {
                            lock (_OutgoingMsgQueue)
                            {
                                switch (message.Type & (MessageTypes.Request | MessageTypes.Response))
                                {
                                    case MessageTypes.Request:
                                        // Pending drops and Sent rises only when _Write finishes
                                        // writing the message.
                                        NumberOfPendingRequests++;
                                        break;
                                    case MessageTypes.Response:
                                        NumberOfPendingResponses++;
                                        break;
                                    default:
                                        // An outgoing message with neither the request bit nor the
                                        // response bit is refused and not queued.
                                        return false;
                                }

                                _OutgoingMsgQueue.Enqueue(message as OutgoingMessage);
                                // Likewise only one write loop runs; the Writing flag guards
                                // against scheduling it twice.
                                if (Protocol.IsWritingOperationNeeded(this) && (ActiveOperations & ConnectionOperations.Writing) == 0)
                                {
                                    ActiveOperations |= ConnectionOperations.Writing;
                                    // The write loop runs on the IO workers.
                                    NetworkOperator.EnqueueIO(_Write);
                                }
                            }

                            break;
                        }
                }

                // Also reached for a message that carries neither or both direction bits, which is
                // not queued.
                return true;
            }
        }
        /// <summary>
        /// The action runs at the start of the next write pass, before any queued message, holding
        /// the write lock.
        /// </summary>
        public void WriteWhenAccessible(Action<OutgoingStream> action)
        {
            // Only enqueues the action and does not schedule a write pass. The action runs when a
            // write pass next runs, which Queue starts for outgoing messages.
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_OutgoingActionQueue)
            {
                _OutgoingActionQueue.Enqueue(action);
            }
        }
        /// <summary>
        /// The action runs at the start of the next read pass in place of reading a message, with
        /// the read lock held and a fresh IncomingStream. Like WriteWhenAccessible, it only
        /// enqueues.
        /// </summary>
        public void ReadWhenAccessible(Action<IncomingStream> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            lock (_IncomingActionQueue)
            {
                _IncomingActionQueue.Enqueue(action);
            }
        }

        #endregion
        #region Private Open/Close

        /// <summary>
        /// Runs initialization, socket setup and handshake in that order; any failure leaves the
        /// connection Closed with socket and stream released in the finally block.
        /// </summary>
        private bool _EndOpen(Socket socket, IPEndPoint server, ConnectionMode mode)
        {
            // Stays false until every step has succeeded; the finally block uses it to choose
            // between activation and cleanup.
            bool result = false;
            lock (_OpLock)
            {
                try
                {
                    State = ConnectionState.Initializing;
                    // Active opens pass the dialed server here; passive opens pass null, which
                    // also clears any server set earlier.
                    RemoteServer = server;
                    RemoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
                    Mode = mode;
                    // Clears any grace deadline left over from an earlier session.
                    _IsRequestingToCloseAtTimeUtc = null;

                    try
                    {
                        // The protocol prepares its per-connection data before the socket is
                        // touched. A failure returns false, and the finally block resets the state
                        // to Closed.
                        Protocol.Initialize(this);
                    }
                    catch (Exception e)
                    {
                        if (!(e is ThreadAbortException))
                        {
                            Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected", "Operation: Initializing", "Error: " + e.Message, e.StackTrace);
                            Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                        }

                        return false;
                    }
                    try
                    {
                        // NoDelay turns off Nagle batching, so small protocol messages go out at
                        // once.
                        socket.NoDelay = true;
                        // Both socket timeouts use IdleTimeout, so a blocked send or receive fails
                        // with an error rather than hanging.
                        socket.SendTimeout = socket.ReceiveTimeout = IdleTimeout;
                        _Socket = socket;
                        _Stream = new NetworkStream(_Socket);
                    }
                    catch (Exception e)
                    {
                        if (!(e is ThreadAbortException))
                        {
                            Log.Write(this, LogType.Warning, "Connection is interrupted", "Operation: Setting up");
                        }

                        return false;
                    }
                    bool handshaked = false;
                    try
                    {
                        // From this point until the state becomes Active, Queue holds messages in
                        // _QueuedDuringHandShaking.
                        State = ConnectionState.Handshaking;
                        // The handshake streams exist only for the duration of the handshake, and
                        // their callbacks update the activity times.
                        using (_IncomingStream = new IncomingStream(_Stream, IdleTimeout, () => LastIncomingUtc = DateTime.UtcNow))
                        using (_OutgoingStream = new OutgoingStream(_Stream, () => LastOutgoingUtc = DateTime.UtcNow))
                        {
                            handshaked = Protocol.Handshake(mode, this, _IncomingStream, _OutgoingStream);
                        }
                    }
                    catch (Exception e)
                    {
                        // Socket and IO failures during the handshake count as an ordinary failed
                        // open and are not reported as errors.
                        if (!(e is ThreadAbortException || e is SocketException || e is IOException))
                        {
                            Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected", "Operation: Handshaking", "State: " + State.ToString(), "Error: " + e.Message, e.StackTrace);
                            Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                        }

                        return false;
                    }

                    // The state is checked again because the protocol may have changed it during
                    // the handshake.
                    if (!handshaked || State != ConnectionState.Handshaking || !_Socket.Connected)
                    {
                        Log.Write(this, LogType.Warning, "Handshake failed", $"Mode: {mode}");
                        return false;
                    }

                    Log.Write(this, LogType.Debug, "Handshake completed", $"Mode: {mode}");
                    // Active is set before the finally block replays the held messages, so Queue
                    // routes them to the real queues instead of holding them again.
                    State = ConnectionState.Active;

                    return result = true;
                }
                catch (ThreadAbortException)
                {
                    // An abort anywhere in the setup ends in the cleanup branch, because result is
                    // still false.
                    return false;
                }
                finally
                {
                    if (result)
                    {
                        ConnectionEventArgs e = new ConnectionEventArgs(this);

                        while (_QueuedDuringHandShaking.Count > 0) Queue(_QueuedDuringHandShaking.Dequeue());

                        // Activity timestamps are reset so the idle clock starts from the moment
                        // the connection opens.
                        LastOutgoingUtc = LastIncomingUtc = DateTime.UtcNow;
                        // The flags are replaced rather than combined, so a stale flag from an
                        // earlier session cannot block the scheduling checks.
                        ActiveOperations = ConnectionOperations.Checking;
                        // The first check is scheduled halfway through the idle timeout; with the
                        // default 30000 ms and no idle time that is 15000 ms from now.
                        NetworkOperator.EnqueueChecker(_Check, DateTime.UtcNow.AddMilliseconds(IdleTimeout / 2 - IdleTime.TotalMilliseconds));

                        // Reading starts only if the protocol asks for it. _Write and
                        // _BeginProcess can start it later.
                        if (Protocol.IsReadingOperationNeeded(this))
                        {
                            ActiveOperations |= ConnectionOperations.Reading;
                            NetworkOperator.EnqueueIO(_Read);
                        }

                        try
                        {
                            // Opened runs synchronously while _OpLock is held, and exceptions from
                            // its handlers are swallowed.
                            Opened?.Invoke(this, e);
                        }
                        catch (Exception) { }
                        Parallel.Queue(() =>
                        {
                            InstanceOpened?.Invoke(this, e);
                        });
                    }
                    else
                    {
                        // A failed open returns to Closed and drops the socket and stream. With
                        // _Socket null, a later Handle for the same socket is not refused by its
                        // same-socket check.
                        State = ConnectionState.Closed;

                        RemoteEndPoint = null;
                        Mode = ConnectionMode.Unknown;

                        _Stream?.Close();
                        _Socket?.Close();
                        _Stream = null;
                        _Socket = null;
                    }
                }
            }
        }

        #endregion
        #region Workers

        /// <summary>
        /// Called by _Check once the link has been idle for more than half of IdleTimeout.
        /// </summary>
        private void _Ping()
        {
            // Only the requesting side sends pings.
            if (State != ConnectionState.Active || !Protocol.IsRequestor(this)) return;
            ProtocolOutgoingRequestMessage msg = null;
            try
            {
                // The protocol may return null, in which case no ping is sent.
                msg = Protocol.GeneratePingMessage();
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                    // A failure to build a ping closes the connection; an abort does not.
                    _BeginClose(ConnectionCloseReason.PingingFailed);
                }
            }
            finally
            {
                // The ping is queued in finally so a message already generated is still sent.
                if (msg != null) Queue(msg);
            }
        }
        /// <summary>
        /// Runs one incoming message on a processor thread; any unexpected exception closes the
        /// connection.
        /// </summary>
        private void _EndProcess(IncomingMessage incomingMessage)
        {
            // Any exception from dispatch reaches the catch at the end, which logs it, reports it
            // and closes the connection.
            try
            {
                // A message that arrives after the connection left Active is dropped without
                // calling FinishProceedMessage.
                if (State != ConnectionState.Active) return;

                // An outgoing message handed here counts as an error and closes the connection.
                if ((incomingMessage.Type & MessageTypes.Incoming) == 0) throw new InvalidOperationException();

                // Each message must have exactly one category bit and exactly one kind bit. Any
                // other combination falls to a default case that throws.
                MessageTypes mcat = incomingMessage.Type & (MessageTypes.SharkMessage | MessageTypes.ProtocolMessage);
                MessageTypes tcat = incomingMessage.Type & (MessageTypes.Request | MessageTypes.Response);

                switch (mcat)
                {
                    case MessageTypes.ProtocolMessage:
                        // Protocol messages are handled under _OpLock, so they run one at a time
                        // and in step with state changes.
                        lock (_OpLock)
                        {
                            switch (tcat)
                            {
                                case MessageTypes.Request:
                                    {
                                        if (Protocol.IsCloseMessage(incomingMessage as ProtocolIncomingRequestMessage))
                                        {
                                            if (_CloseReason == ConnectionCloseReason.Unknown) _CloseReason = ConnectionCloseReason.RequestedByRemoteMachine;
                                            // The remote side asked to close, so no close message
                                            // is sent back.
                                            _NotifyOnClosing = false;
                                            // Close still checks IsClosable and uses no grace
                                            // period, so the teardown happens at the next _Check.
                                            Close();
                                        }
                                        else if (Protocol.IsPingMessage(incomingMessage as ProtocolIncomingRequestMessage))
                                        {
                                            // The protocol builds the ping answer; a null answer
                                            // sends nothing.
                                            ProtocolOutgoingResponseMessage msg = Protocol.AnswerPingMessage(incomingMessage as ProtocolIncomingRequestMessage);
                                            if (msg != null) Queue(msg);
                                        }
                                        else Protocol.ProcessProtocolRequest(this, incomingMessage as ProtocolIncomingRequestMessage);
                                        break;
                                    }
                                case MessageTypes.Response:
                                    // Responses to protocol requests go straight to the protocol,
                                    // with no transaction lookup here.
                                    Protocol.ProcessProtocolResponse(this, incomingMessage as ProtocolIncomingResponseMessage);
                                    break;
                                default:
                                    throw new InvalidOperationException();
                            }
                        }
                        // FinishProceedMessage runs after the handler, outside the lock.
                        Protocol.FinishProceedMessage(incomingMessage, this);
                        break;
                    case MessageTypes.SharkMessage:
                        switch (tcat)
                        {
                            case MessageTypes.Request:
                                {
                                    // Id 0 is never handed out by RequestAsync, so a request
                                    // carrying it is treated as a processing error and closes the
                                    // connection.
                                    if (incomingMessage.TransactionID == 0ul)
                                        throw new InvalidOperationException();

                                    SharkIncomingRequestMessage request = incomingMessage as SharkIncomingRequestMessage;
                                    // The name is first mapped to its original form, then looked
                                    // up among the registered services.
                                    Service[] services = Services.Get(Services.GetOriginalName(request.ServiceName));
                                    // A service name must resolve to exactly one service; no match
                                    // or several matches yields UnrecognizedService.
                                    Service service = services.Length != 1 ? null : services[0];

                                    // The service must also implement INetworkServiceHandler; a
                                    // service that does not is answered as unrecognized.
                                    if (service == null || !service.Is<INetworkServiceHandler>())
                                    {
                                        // Every early answer carries the request's transaction id,
                                        // so the peer can match it to its waiting state.
                                        Queue(new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.UnrecognizedService, null, false, Protocol.GenerateResponseState(request)));
                                        Protocol.FinishProceedMessage(incomingMessage, this);
                                        return;
                                    }

                                    object serviceRequest;
                                    // Services that take a DataStream get the raw request data;
                                    // all others get it converted to their data type.
                                    if (service.DataType != typeof(DataStream))
                                    {
                                        try
                                        {
                                            serviceRequest = Protocol.Convert(request.Data, service.DataType);
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            // An abort during conversion answers NotProceed rather
                                            // than MalformedRequestData.
                                            Queue(new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.NotProceed, null, false, Protocol.GenerateResponseState(request)));
                                            Protocol.FinishProceedMessage(incomingMessage, this);
                                            return;
                                        }
                                        catch (Exception)
                                        {
                                            Queue(new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.MalformedRequestData, null, false, Protocol.GenerateResponseState(request)));
                                            Protocol.FinishProceedMessage(incomingMessage, this);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        serviceRequest = request.Data;
                                    }

                                    // Builds a NetworkServiceRequestInfo for the service's data
                                    // type by reflection, since that type is only known at run
                                    // time.
                                    INetworkServiceRequestInfo iobject = typeof(NetworkServiceRequestInfo<>).
                                        MakeGenericType(new Type[] { service.DataType }).
                                        GetConstructor(new Type[] { typeof(Connection), typeof(object), typeof(object), service.DataType }).
                                        Invoke(new object[] { this, request.State, Protocol.GenerateResponseState(request), serviceRequest }) as INetworkServiceRequestInfo;
                                    // Captured by the callback below, which can run after
                                    // _EndProcess has already returned.
                                    SharkOutgoingResponseMessage response = null;

                                    // The service runs asynchronously, and the callback builds and
                                    // queues the response when it finishes.
                                    service.ProcessAsync(iobject).RegisterCallback((x, y) =>
                                    {
                                        try
                                        {
                                            // The response state comes from the request info built
                                            // above, carried through the execution state.
                                            object resstate = ((x as ServiceExecutionState).Request as INetworkServiceRequestInfo).ResponseState;
                                            if (x.Exception == null)
                                            {
                                                DataStream serviceResponse = null;
                                                bool serviceResponseModified = false;
                                                // Return values other than DataStream are
                                                // serialized; a failure answers
                                                // ResponseIsNotTransportable.
                                                if (service.ReturnType != typeof(DataStream))
                                                {
                                                    try
                                                    {
                                                        serviceResponse = Protocol.Convert(x.Response);
                                                        serviceResponseModified = true;
                                                    }
                                                    catch (Exception)
                                                    {
                                                        response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.ResponseIsNotTransportable, null, false, resstate);
                                                        Protocol.FinishProceedMessage(incomingMessage, this);
                                                        Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Service response is not transportable", $"Service: {service}");
                                                    }
                                                }
                                                else
                                                {
                                                    // A null DataStream result is sent as a response
                                                    // with no data.
                                                    if (x.Response != null)
                                                    {
                                                        // The returned stream is copied so the response
                                                        // cannot be changed by the service after it is
                                                        // queued; the lock holds off other users of the
                                                        // source while it is copied.
                                                        DataStream copy = new DataStream();
                                                        lock (x.Response)
                                                        {
                                                            DataStream source = x.Response as DataStream;
                                                            source.Seek(0, SeekOrigin.Begin);
                                                            source.CopyTo(copy, source.Length, IdleTimeout);
                                                            copy.Seek(0, SeekOrigin.Begin);
                                                            serviceResponse = copy;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        serviceResponse = null;
                                                    }
                                                }

                                                // A response already set by a failed conversion is
                                                // kept instead of being replaced with OK.
                                                if (response == null)
                                                {
                                                    // Reached only when no earlier branch set a
                                                    // response; the answer is OK with the serialized or
                                                    // copied data.
                                                    response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.OK, serviceResponse, serviceResponseModified, resstate);
                                                }
                                            }
                                            else if (x.Exception is InvalidServiceDataException)
                                            {
                                                // The service rejected the request data, so the
                                                // answer is MalformedRequestData.
                                                response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.MalformedRequestData, null, false, resstate);
                                                Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Malformed request data", $"Service: {service}");
                                            }
                                            else if (x.Exception is NotProcessedServiceException)
                                            {
                                                // The service declined to process the request, so
                                                // the answer is NotProceed.
                                                response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.NotProceed, null, false, resstate);
                                            }
                                            else
                                            {
                                                // Every other exception, including an abort, answers
                                                // ProcessingError and differs only in what is
                                                // logged.
                                                if (x.Exception is ThreadAbortException)
                                                {
                                                    Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Service processing procedure is aborted", $"Service: {service}");
                                                }
                                                else
                                                {
                                                    Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Error detected during service processing procedure", $"Service: {service}", $"Error:{x.Exception.Message}", x.Exception.StackTrace);
                                                }

                                                response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.ProcessingError, null, false, resstate);
                                            }
                                        }
                                        catch (ThreadAbortException)
                                        {
                                            // An abort while the response is being built still
                                            // answers ProcessingError, with the same response
                                            // state.
                                            object resstate = ((x as ServiceExecutionState).Request as INetworkServiceRequestInfo).ResponseState;
                                            response = new SharkOutgoingResponseMessage(request.TransactionID, RequestResult.ProcessingError, null, false, resstate);
                                        }
                                        finally
                                        {
                                            // A response is always queued, whatever the outcome of
                                            // the service.
                                            Queue(response);
                                            Protocol.FinishProceedMessage(incomingMessage, this);
                                        }
                                    });

                                    break;
                                }
                            case MessageTypes.Response:
                                {
                                    if (incomingMessage.TransactionID == 0ul)
                                        throw new InvalidOperationException();

                                    // Remains null when no request with this id is waiting.
                                    ServiceRequestState state = null;
                                    lock (_ExecutingRequestStates)
                                    {
                                        // The entry is removed as soon as it is found, so a
                                        // duplicate response for the same id is not delivered
                                        // twice.
                                        state = _ExecutingRequestStates.ContainsKey(incomingMessage.TransactionID) ? _ExecutingRequestStates[incomingMessage.TransactionID] : null;
                                        _ExecutingRequestStates.Remove(incomingMessage.TransactionID);
                                    }

                                    // The peer's result code is passed to the state as is, so an
                                    // OK transport can still carry a code such as
                                    // UnrecognizedService.
                                    RequestResult result = (incomingMessage as SharkIncomingResponseMessage).Result;
                                    // The expected type recorded by RequestAsync decides whether
                                    // the data is converted or handed over raw.
                                    if (state.Expecting != typeof(DataStream))
                                    {
                                        object response = null;
                                        Exception exception = null;
                                        try
                                        {
                                            // An empty body yields the default value: a new
                                            // instance for value types, null for reference types.
                                            response = (incomingMessage.Data?.Length ?? 0L) > 0 ? Protocol.Convert(incomingMessage.Data, state.Expecting) : state.Expecting.IsValueType ? Activator.CreateInstance(state.Expecting) : null;
                                        }
                                        catch (Exception e)
                                        {
                                            exception = e;
                                        }
                                        finally
                                        {
                                            if (exception != null)
                                            {
                                                // An abort during conversion reports Aborted; any
                                                // other conversion error reports
                                                // MalformedResponseData.
                                                state.NotifyFailure(exception is ThreadAbortException ? RequestResult.Aborted : RequestResult.MalformedResponseData, exception);
                                            }
                                            else
                                            {
                                                // Conversion succeeded, so the state completes with
                                                // the peer's code and the converted value.
                                                state.NotifySuccess(result, response);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A DataStream caller gets the response data as it
                                        // arrived, without conversion.
                                        state.NotifySuccess(result, incomingMessage.Data);
                                    }

                                    // The protocol is told the response is finished only after the
                                    // waiting state has been completed.
                                    Protocol.FinishProceedMessage(incomingMessage, this);
                                    break;
                                }
                            default:
                                throw new InvalidOperationException();
                        }
                        break;
                    default:
                        throw new InvalidOperationException();
                }
            }
            catch (Exception e)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected during message processing procedure", $"Operation: {ConnectionOperations.Processing}", "Error: " + e.Message, e.StackTrace);
                Shark.Runtime.Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                // Any error in processing closes the connection with ErrorDurringProcessing as its
                // reason.
                _BeginClose(ConnectionCloseReason.ErrorDurringProcessing);
            }
        }
        /// <summary>
        /// Takes one message from the incoming queue and hands it to a separate processor task, so
        /// several messages can be in process at the same time.
        /// </summary>
        private void _BeginProcess()
        {
            try
            {
                // When the connection is no longer Active, the loop clears its flag and stops. The
                // finally block then reaches the same result.
                if (State != ConnectionState.Active)
                {
                    lock (_OpLock)
                    {
                        ActiveOperations &= ~ConnectionOperations.Processing;
                    }
                    return;
                }

                IncomingMessage processingMessage;
                lock (_IncomingMsgQueue)
                {
                    // Only one message is taken per pass. The finally block reschedules the loop
                    // for the next one.
                    processingMessage = _IncomingMsgQueue.Count > 0 ? _IncomingMsgQueue.Dequeue() : null;
                    if (processingMessage != null)
                    {
                        // Waiting counters drop as soon as the message leaves the queue, before it
                        // is processed.
                        switch (processingMessage.Type & (MessageTypes.Request | MessageTypes.Response))
                        {
                            case MessageTypes.Request:
                                NumberOfWaitingRequests--;
                                break;
                            case MessageTypes.Response:
                                NumberOfWaitingResponses--;
                                break;
                        }
                    }
                }

                if (processingMessage != null)
                {
                    // Becomes false if raising the counter fails, in which case the message is not
                    // processed and the counter stays balanced.
                    bool deferable = true;
                    try
                    {
                        lock (_OpLock)
                        {
                            // NumberOfProcessingMessages keeps the close in _Check waiting until
                            // every message handed out has finished.
                            NumberOfProcessingMessages++;
                        }
                    }
                    catch (Exception)
                    {
                        deferable = false;
                    }
                    finally
                    {
                        if (deferable)
                        {
                            // The message runs on its own processor task. The counter drops in
                            // that task's finally block, even when _EndProcess throws.
                            NetworkOperator.EnqueueProcessor(() =>
                            {
                                try
                                {
                                    _EndProcess(processingMessage);
                                }
                                finally
                                {
                                    lock (_OpLock)
                                    {
                                        NumberOfProcessingMessages--;
                                    }
                                }
                            });
                        }
                    }
                }
            }
            finally
            {
                lock (_OpLock)
                {
                    // Restarts reading if the read loop stopped while the protocol now needs it.
                    if (State == ConnectionState.Active && Protocol.IsReadingOperationNeeded(this) && (ActiveOperations & ConnectionOperations.Reading) == 0)
                    {
                        ActiveOperations |= ConnectionOperations.Reading;
                        NetworkOperator.EnqueueIO(_Read);
                    }
                    // The loop reschedules itself while the protocol needs processing; otherwise
                    // it clears its flag so Queue can start it again.
                    if (State == ConnectionState.Active && Protocol.IsProcessingOperationNeeded(this))
                    {
                        // The rescheduled loop keeps its Processing flag set, so Queue does not
                        // start a second one.
                        NetworkOperator.EnqueueProcessor(_BeginProcess);
                    }
                    else ActiveOperations &= ~ConnectionOperations.Processing;
                }
            }
        }
        /// <summary>
        /// One read pass: a queued read action runs first; otherwise one message is read and
        /// queued. Every failure is mapped to a close reason.
        /// </summary>
        private void _Read()
        {
            try
            {
                // A pass that starts after the connection left Active does nothing; the finally
                // block then clears the Reading flag.
                if (State != ConnectionState.Active) return;

                // The read lock is held for the whole pass, so _EndClose and Reconnect wait for a
                // read in progress.
                lock (_RdLock)
                {
                    Action<IncomingStream> action;
                    lock (_IncomingActionQueue)
                    {
                        action = _IncomingActionQueue.Count > 0 ? _IncomingActionQueue.Dequeue() : null;
                    }
                    if (action != null)
                    {
                        // Each action gets a fresh stream that uses the idle timeout and updates
                        // LastIncomingUtc.
                        using (_IncomingStream = new IncomingStream(_Stream, IdleTimeout, () => LastIncomingUtc = DateTime.UtcNow))
                        {
                            action(_IncomingStream);
                        }
                    }
                    else
                    {
                        IncomingMessage incomingMessage;
                        using (_IncomingStream = new IncomingStream(_Stream, IdleTimeout, () => LastIncomingUtc = DateTime.UtcNow))
                        {
                            // The protocol reads one message. A null result means nothing is
                            // queued in this pass.
                            incomingMessage = Protocol.ReadMessage(this, _IncomingStream);
                        }

                        if (incomingMessage != null)
                        {
                            // The return still goes through the finally block below, which
                            // schedules the next read.
                            Queue(incomingMessage);
                            return;
                        }
                    }
                }
            }
            catch (SocketException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is interrupted", $"Operation: {ConnectionOperations.Reading}");
                // Socket and IO errors count as an interrupted link and are logged at debug level
                // only.
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (IOException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is interrupted", $"Operation: {ConnectionOperations.Reading}");
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (ProtocolViolationException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Protocol violation detected", $"Operation: {ConnectionOperations.Reading}");
                // A protocol violation is the only read failure given its own close reason.
                _BeginClose(ConnectionCloseReason.ProtocolViolation);
            }
            catch (Exception e)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected", $"Operation: {ConnectionOperations.Reading}", "Error: " + e.Message, e.StackTrace);
                Shark.Runtime.Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                // Unexpected errors are both logged and raised through ErrorDetected before the
                // close.
                _BeginClose(ConnectionCloseReason.ErrorDuringReading);
            }
            finally
            {
                lock (_OpLock)
                {
                    // Reading reschedules itself as long as the connection is active and the
                    // protocol still needs reads.
                    if (State == ConnectionState.Active && Protocol.IsReadingOperationNeeded(this))
                    {
                        NetworkOperator.EnqueueIO(_Read);
                    }
                    else
                    {
                        ActiveOperations &= ~ConnectionOperations.Reading;
                    }
                }
            }
        }
        /// <summary>
        /// Runs periodically: it finishes a pending close, closes an idle link or sends a ping once
        /// half of the idle timeout has passed.
        /// </summary>
        private void _Check()
        {
            try
            {
                // For a connection already Closed, the finally block clears the Checking flag and
                // does not reschedule.
                if (State == ConnectionState.Closed)
                {
                    return;
                }
                else if (State == ConnectionState.Closing)
                {
                    // During a grace period, waits until the deadline for data or end of stream
                    // from the peer; the IOException from a read timeout just ends the wait.
                    if (_IsRequestingToCloseAtTimeUtc != null && _IsRequestingToCloseAtTimeUtc > DateTime.UtcNow)
                    {
                        try
                        {
                            // The read timeout is at least 1 ms, since 0 would mean waiting
                            // without limit.
                            _Stream.ReadTimeout = Math.Max(1, (int)(_IsRequestingToCloseAtTimeUtc.Value - DateTime.UtcNow).TotalMilliseconds);
                            // The byte read here, if any arrives, is discarded. The read only
                            // serves to wait for the peer.
                            _Stream.ReadByte();
                        }
                        catch (IOException)
                        {
                            Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is closed before closing timeout eslapsed");
                        }
                        finally
                        {
                            _IsRequestingToCloseAtTimeUtc = null;
                        }
                    }

                    lock (_OpLock)
                    {
                        // The teardown starts only when Checking is the only active operation and
                        // no message is still being processed; otherwise it is tried again at the
                        // next check.
                        if (ActiveOperations == ConnectionOperations.Checking && NumberOfProcessingMessages == 0) _EndClose();
                    }
                }
                // Also reached after the Closing branch, where the state is no longer Active, so
                // nothing more happens in that case.
                if (State == ConnectionState.Active)
                {
                    // With IdleTimeout 30000: idle 31000 ms closes with Timeout, idle 20000 ms
                    // sends a ping, and idle 10000 ms does nothing.
                    if (IdleTime.TotalMilliseconds > IdleTimeout)
                    {
                        _BeginClose(ConnectionCloseReason.Timeout);
                    }
                    else
                    {
                        if (IdleTime.TotalMilliseconds > IdleTimeout / 2)
                        {
                            _Ping();
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // A socket error during a check closes the link as interrupted.
                Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is interrupted", $"Procedure: {ConnectionOperations.Checking}");
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException))
                {
                    Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected", $"Operation: {ConnectionOperations.Checking}", "Error: " + e.Message, e.StackTrace);
                    Shark.Runtime.Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                }
                // Unlike the other errors, an abort is not reported here, but it still closes the
                // connection.
                _BeginClose(ConnectionCloseReason.ErrorDuringChecking);
            }
            finally
            {
                lock (_OpLock)
                {
                    if (State != ConnectionState.Closed)
                    {
                        // The next check is due when half of the idle timeout has passed since the
                        // last activity; with 30000 ms and 10000 ms idle that is 5000 ms from now.
                        // Checks keep running through Closing until the connection is Closed.
                        NetworkOperator.EnqueueChecker(_Check, DateTime.UtcNow.AddMilliseconds(IdleTimeout / 2 - IdleTime.TotalMilliseconds));
                    }
                    else
                    {
                        // Once Closed, the check loop ends. With an idle time past half of
                        // IdleTimeout, the computed time is already in the past, for example 15000
                        // − 20000 = −5000 ms, so the next check is due at once.
                        ActiveOperations &= ~ConnectionOperations.Checking;
                    }
                }
            }
        }
        /// <summary>
        /// One write pass: a queued write action runs first; otherwise the head message is written
        /// and is dequeued only once the protocol reports it done, so a partial write is retried on
        /// the next pass.
        /// </summary>
        private void _Write()
        {
            try
            {
                // A pass that starts after the connection left Active does nothing, and the
                // finally block clears the Writing flag.
                if (State != ConnectionState.Active) return;

                // The write lock is held for the whole pass, so _EndClose and Reconnect wait for a
                // write in progress.
                lock (_WrLock)
                {
                    Action<OutgoingStream> action;
                    lock (_OutgoingActionQueue)
                    {
                        action = _OutgoingActionQueue.Count > 0 ? _OutgoingActionQueue.Dequeue() : null;
                    }
                    if (action != null)
                    {
                        using (_OutgoingStream = new OutgoingStream(_Stream, () => LastOutgoingUtc = DateTime.UtcNow))
                        {
                            action(_OutgoingStream);
                        }
                    }
                    else
                    {
                        OutgoingMessage outgoingMessage;
                        lock (_OutgoingMsgQueue)
                        {
                            // The head is only peeked, so a message the protocol has not finished
                            // writing stays first for the next pass.
                            outgoingMessage = _OutgoingMsgQueue.Count > 0 ? _OutgoingMsgQueue.Peek() : null;
                        }

                        if (outgoingMessage != null)
                        {
                            bool fetch;
                            using (_OutgoingStream = new OutgoingStream(_Stream, () => LastOutgoingUtc = DateTime.UtcNow))
                            {
                                // True means the message is fully written and can leave the queue.
                                fetch = Protocol.WriteMessage(outgoingMessage, this, _OutgoingStream);
                            }

                            if (fetch)
                            {
                                // Only Shark requests have a waiting state to notify; protocol
                                // requests and all responses skip this step.
                                if ((outgoingMessage.Type & (MessageTypes.SharkMessage | MessageTypes.Request)) == (MessageTypes.SharkMessage | MessageTypes.Request))
                                {
                                    // Marks a request as started once its bytes are on the wire;
                                    // a request answered meanwhile is no longer listed.
                                    ServiceRequestState started;
                                    lock (_ExecutingRequestStates)
                                        _ExecutingRequestStates.TryGetValue(outgoingMessage.TransactionID, out started);
                                    started?.NotifyStart();
                                }

                                // The protocol is told the message is done before it leaves the
                                // queue.
                                Protocol.FinishProceedMessage(outgoingMessage, this);

                                lock (_OutgoingMsgQueue)
                                {
                                    // Only _Write removes messages from this queue, and it holds
                                    // _WrLock, so the head is still the message just written.
                                    _OutgoingMsgQueue.Dequeue();
                                    switch (outgoingMessage.Type & (MessageTypes.Request | MessageTypes.Response))
                                    {
                                        case MessageTypes.Request:
                                            NumberOfPendingRequests--;
                                            NumberOfSentRequests++;
                                            break;
                                        case MessageTypes.Response:
                                            NumberOfPendingResponses--;
                                            NumberOfSentResponses++;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is interrupted", $"Operation: {ConnectionOperations.Writing}");
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (IOException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Debug, "Connection is interrupted", $"Operation: {ConnectionOperations.Writing}");
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (ProtocolViolationException)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Warning, "Protocol violation detected", $"Operation: {ConnectionOperations.Writing}");
                // A protocol violation while writing is closed as an interrupted link, unlike the
                // read path.
                _BeginClose(ConnectionCloseReason.ConnectionInterrupted);
            }
            catch (Exception e)
            {
                Shark.Utilities.Log.Write(this, Utilities.LogType.Error, "Error detected", $"Operation: {ConnectionOperations.Writing}", "Error: " + e.Message, e.StackTrace);
                Shark.Runtime.Parallel.Queue(() => ErrorDetected?.Invoke(this, new ConnectionErrorDetectedEventArgs(e)));
                // Any other write error is logged, reported, and closed as ErrorDuringWriting.
                _BeginClose(ConnectionCloseReason.ErrorDuringWriting);
            }
            finally
            {
                lock (_OpLock)
                {
                    // Restarts reading if the read loop stopped while the protocol now needs it.
                    if (State == ConnectionState.Active && Protocol.IsReadingOperationNeeded(this) && (ActiveOperations & ConnectionOperations.Reading) == 0)
                    {
                        ActiveOperations |= ConnectionOperations.Reading;
                        NetworkOperator.EnqueueIO(_Read);
                    }

                    if (State == ConnectionState.Active && Protocol.IsWritingOperationNeeded(this))
                    {
                        // The rescheduled pass keeps the Writing flag set, so Queue does not start
                        // a second writer.
                        NetworkOperator.EnqueueIO(_Write);
                    }
                    else
                    {
                        ActiveOperations &= ~ConnectionOperations.Writing;
                    }
                }
            }
        }

        #endregion
        #region Process Callbacks

        /// <summary>
        /// Ends the async connect; on failure the client is closed, so Open and Reconnect see it as
        /// not connected after their wait.
        /// </summary>
        private static void _BeginConnectCallback(IAsyncResult result)
        {
            // The TcpClient passed as async state by Open and Reconnect.
            TcpClient client = result.AsyncState as TcpClient;
            try
            {
                // EndConnect throws SocketException when the connect failed.
                client.EndConnect(result);
                if (client.Client == null || !client.Connected)
                {
                    client.Close();
                }
            }
            catch (NullReferenceException)
            {
                // Each exception caught here closes the client; any other exception is not handled
                // here.
                client.Close();
            }
            catch (ObjectDisposedException)
            {
                client.Close();
            }
            catch (SocketException)
            {
                client.Close();
            }
        }

        #endregion
    }
}
