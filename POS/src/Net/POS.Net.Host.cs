/*
 * Runs the host side of a point-of-sale network. A UDP listener on BroadcastPort receives
 * four-byte port announcements, and each announcing machine is sent a join request and, if it
 * accepts, is registered as a numbered client. Lookup tables under _ClientLocker map endpoints,
 * staff and client IDs to one another, while PairUp keeps each staff member paired with one client
 * and tracks which printing group each bartender views. Data changes bump _DataVersion inside
 * LockDataSynchronization, and a per-client UpdateClientDataTask sends current data timestamps
 * whenever that client's confirmed version is behind, falling back to CheckClient and removal when
 * the client stops answering. Whether the host runs follows RMSCommunicator login and
 * emergency-mode events; when it stops, clients are told to leave and the tables are cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Shark;
using Shark.Components;
using Shark.Net;
using Shark.Net.Protocols;
using Shark.Runtime;
using Shark.Utilities;
using RMS.Common;
using RMS.Data;
using RMS.Net;
using RMS.Runtime;
using POS.Business;
using POS.Data;

namespace POS.Net
{
  public sealed class Host : Worker, IAutomation
  {
    /// <summary>
    /// UDP port the listener binds on every interface; datagrams arriving there are expected to be
    /// four-byte port numbers, handled by UdpRequestHandlingTask.
    /// </summary>
    public const int BroadcastPort = 48225;

    /// <summary>
    /// Raised by LockDataSynchronization from its finally block after the lock is released, and
    /// only when the wrapped action changed _DataVersion, so handlers never run while holding
    /// _OperationLocker.
    /// </summary>
    public static event Action DataUpdated;

    /// <summary>
    /// Endpoint text to client ID; the local client is keyed as "self" and remote ones by their
    /// ip:port text, and the lookups normalise endpoints the same way through
    /// Communicator.IsLocalServer.
    /// </summary>
    private static Dictionary<string, int> _ClientEP_2_ClientID_LU = new Dictionary<string, int>();
    /// <summary>
    /// Staff ID to the client that staff is logged in on; as a dictionary it holds one client per
    /// staff, and PairUp keeps ClientInfo.Staff in step with it.
    /// </summary>
    private static Dictionary<UInt64, int> _StaffID_2_ClientID_LU = new Dictionary<UInt64, int>();
    /// <summary>
    /// Master client table: a client counts as registered exactly while its ID is a key here, and
    /// UpdateClientDataTask ends once HasClient(int) no longer finds it.
    /// </summary>
    private static Dictionary<int, ClientInfo> _ClientID_2_ClientInfo_LU = new Dictionary<int, ClientInfo>();
    /// <summary>
    /// Client ID to the last _DataVersion that client confirmed; 0 means nothing confirmed, which
    /// always forces a send because _DataVersion starts at 1. Guarded by locking the dictionary
    /// itself.
    /// </summary>
    private static Dictionary<int, UInt64> _ClientDataVersion = new Dictionary<int, UInt64>();
    /// <summary>
    /// Staff ID to the printing group that bartender views, 0 meaning all groups; locked on itself
    /// and, where the shown code nests it, always taken inside _ClientLocker.
    /// </summary>
    private static Dictionary<UInt64, UInt64> _ViewingPrintingGroups = new Dictionary<UInt64, UInt64>();
    /// <summary>
    /// One lock object per endpoint text, created on demand under _ClientLocker, so CheckClient and
    /// InviteClient for the same endpoint run one at a time, each waiting up to 5 s for a join
    /// reply.
    /// </summary>
    private static Dictionary<string, Object> _EndPointLockers = new Dictionary<string, Object>();
    /// <summary>
    /// Null while no socket is bound; UdpRequestHandlingTask treats null as the signal to start
    /// one.
    /// </summary>
    private static UdpClient _Listener = null;
    /// <summary>
    /// Guards replacing _Listener and reading or bumping _DataVersion.
    /// </summary>
    private static Object _OperationLocker = new Object();
    /// <summary>
    /// Guards the three client tables, the token counter and _EndPointLockers.
    /// </summary>
    private static Object _ClientLocker = new Object();
    // Login and Retire do not lock the worker itself: RegisterTask takes that lock, and AddClient
    // calls it while holding _ClientLocker, which a login reaches through the requests that clearing
    // the caches makes.
    private static Object _LoginLocker = new Object();
    /// <summary>
    /// Pre-incremented by NextEmergencyModeActivationToken, so the first value handed out is 1;
    /// InviteClient uses these values as client IDs, which is why ID checks reject anything below
    /// 1.
    /// </summary>
    private static Int32 SlaveTokenCounter = 0;
    internal static Host _Singleton = new Host();
    /// <summary>
    /// Starts at 1 so a client entry of 0 is always behind.
    /// </summary>
    private static UInt64 _DataVersion = 1UL;

    /// <summary>
    /// The start value only checks IsLoggedIn; afterwards the handlers wired in the static
    /// constructor set it true only for a login or emergency mode with the Host credential type,
    /// and false on logout or when emergency mode ends.
    /// </summary>
    public static bool Started
    {
      get;
      private set;
    } = RMSCommunicator.IsLoggedIn;

    public static bool Ready
    {
      get;
      internal set;
    } = false;

    /// <summary>
    /// Ties Started to RMSCommunicator login and emergency-mode events, and stops the UDP listener
    /// whenever Server&lt;Fat&gt; resets.
    /// </summary>
    static Host()
    {
      LastClientCredentialUpdate = GlobalSettings.BeginOfTime;
      Server<Fat>.Reset += FatServer_Reset;

      RMSCommunicator.LoggedIn += RMSCommunicator_LoggedIn;
      RMSCommunicator.LoggedOut += RMSCommunicator_LoggedOut;
      RMSCommunicator.EmergencyModeActivated += RMSCommunicator_EmergencyModeActivated;
      RMSCommunicator.EmergencyModeDeactivated += RMSCommunicator_EmergencyModeDeactivated;
    }

    private static void RMSCommunicator_EmergencyModeDeactivated()
    {
      Started = false;
    }

    private static void RMSCommunicator_EmergencyModeActivated()
    {
      Started = RMSCommunicator.CredentialType == RMS.Security.CredentialType.Host;
    }

    private static void RMSCommunicator_LoggedOut()
    {
      Started = false;
    }

    private static void RMSCommunicator_LoggedIn()
    {
      Started = RMSCommunicator.CredentialType == RMS.Security.CredentialType.Host;
    }

    private static void FatServer_Reset()
    {
      StopUdpListener();
    }

    private Host()
    {
    }

    /// <summary>
    /// Closes any previous socket first, then binds a fresh broadcast-capable one; ReuseAddress
    /// with non-exclusive use lets other sockets on the machine bind the same port. On failure
    /// _Listener is left null, so the null check in UdpRequestHandlingTask will try again.
    /// </summary>
    private static void StartUdpListener()
    {
      lock(_OperationLocker)
        try
        {
          if(_Listener != null)
          {
            try
            {
              _Listener.Close();
            }
            catch(Exception exc)
            {
            }
          }

          _Listener = new UdpClient()
          {
            DontFragment = true,
            EnableBroadcast = true,
            ExclusiveAddressUse = false
          };

          _Listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
          _Listener.ExclusiveAddressUse = false;
          _Listener.Client.Bind(new IPEndPoint(IPAddress.Any, BroadcastPort));
          if(Framework.LogEnabled) Log<Client>.Information("UDP Listener is started", "Port: " + BroadcastPort);
        }
        catch(Exception exc)
        {
          _Listener = null;
          if(Framework.LogEnabled) Log<Client>.Error("UDP Listener is not started ", "Port: " + BroadcastPort);
        }
    }

    /// <summary>
    /// Nulls _Listener in finally even when Close throws, so afterwards the listener is treated as
    /// gone either way.
    /// </summary>
    private static void StopUdpListener()
    {
      lock(_OperationLocker)
        try
        {
          if(_Listener != null)
          {
            _Listener.Close();
            if(Framework.LogEnabled) Log<Client>.Information("UDP Listener is stopped");
          }
        }
        catch(SocketException)
        {
          if(Framework.LogEnabled) Log<Client>.Information("UDP Listener is not stopped");
        }
        finally
        {
          _Listener = null;
        }
    }

    /// <summary>
    /// Snapshot of last-modified UTC times per synchronised data type, sent as the body of the
    /// validate request; configuration and table lock state are written last, overriding any
    /// registered entries for those two types.
    /// </summary>
    public static Dictionary<Data.DataTypes, DateTime> DataInformation
    {
      get
      {
        var result = new Dictionary<Data.DataTypes, DateTime>();
        foreach(var id in SynchronizationContractAttribute.RegisteredDataTypeIdentifiers)
          result[id] = SynchronizationContractAttribute.Get(id).LastDataModifiedUtc;

        result[Data.DataTypes.Configuration] = Business.Configuration.LastUpdate;
        result[Data.DataTypes.TablesLockState] = Business.Table.LastLockModifiedUtc;

        return result;
      }
    }

    /// <summary>
    /// Callers bump the version inside LockDataSynchronization so DataUpdated fires; Monitor locks
    /// are reentrant, so calling this from within the wrapped action works.
    /// </summary>
    internal static void UpdateDataVersion()
    {
      lock(_OperationLocker)
        _DataVersion++;
    }

    /// <summary>
    /// Runs action under _OperationLocker and compares versions afterwards: with version 5, an
    /// action that calls UpdateDataVersion leaves 6, and DataUpdated is raised once after the lock
    /// is released. The check sits in finally, so an action that throws after bumping still raises
    /// the event.
    /// </summary>
    internal static void LockDataSynchronization(Action action)
    {
      var oldDataVersion = 0UL;

      try
      {
        lock(_OperationLocker)
        {
          oldDataVersion = _DataVersion;
          action?.Invoke();
        }
      }
      finally
      {
        if(oldDataVersion != _DataVersion)
          DataUpdated?.Invoke();
      }
    }

    /// <summary>
    /// Same as the Action overload but returns the function's result, or default(T) for a null
    /// function.
    /// </summary>
    internal static T LockDataSynchronization<T>(Func<T> action)
    {
      var oldDataVersion = 0UL;

      try
      {
        lock(_OperationLocker)
        {
          oldDataVersion = _DataVersion;
          return action != null ? action() : default(T);
        }
      }
      finally
      {
        if(oldDataVersion != _DataVersion)
          DataUpdated?.Invoke();
      }
    }

    /// <summary>
    /// Sends the leave request to every client and closes each connection in its callback; the
    /// connection travels as request state because the tables are cleared right afterwards and the
    /// callback could not look it up. UpdateClientDataTask loops end once HasClient turns false.
    /// </summary>
    protected override void Shutdown()
    {
      StopUdpListener();

      lock(_ClientLocker)
      {
        foreach(var info in _ClientID_2_ClientInfo_LU)
          RequestASync
          (
            info.Key,
            "POS.Client.Leave_5_0_1000",
            Server<Fat>.Port,
            false,
            (result, connection) => (connection as Connection)?.Close(),
            info.Value.Connection
          );

        _ClientEP_2_ClientID_LU.Clear();
        _ClientID_2_ClientInfo_LU.Clear();
        _StaffID_2_ClientID_LU.Clear();

        lock(_ViewingPrintingGroups)
          _ViewingPrintingGroups.Clear();
      }
    }

    /// <summary>
    /// Registers the UDP handling task; per-client tasks are registered later by AddClient.
    /// </summary>
    protected override void Initialise()
    {
      RegisterTask(new Shark.Task(UdpRequestHandlingTask), null, true);
    }

    /// <summary>
    /// While Started, either starts the listener or drains pending datagrams; when not Started it
    /// shuts the host down, dropping every client. Each call ends with a one-second wait.
    /// </summary>
    private static void UdpRequestHandlingTask(object state)
    {
      // Works on a local copy so a concurrent StopUdpListener nulling the field does not affect
      // this call.
      var listener = _Listener;

      if(Started)
      {
        try
        {
          if(listener == null)
          {
            StartUdpListener();
          }
          else
          {
            // More than 3 bytes pending means a datagram of at least the accepted four-byte size
            // may be waiting.
            while(listener.Available > 3)
            {
              var clientServerEP = (IPEndPoint)null;
              var bytes = listener.Receive(ref clientServerEP);

              // Only four-byte datagrams count: they carry the port the sender's server listens
              // on, copied in the machine's byte order. A datagram sent from port 50000 carrying
              // 9000 leads to an invitation to the same address on port 9000.
              if((bytes != null) && (bytes.Length == 4) && (clientServerEP != null))
              {
                var port = new int[1];
                Buffer.BlockCopy(bytes, 0, port, 0, 4);

                // Values outside 0 to 65535 are dropped.
                if((port[0] < IPEndPoint.MinPort) || (port[0] > IPEndPoint.MaxPort))
                  continue;

                clientServerEP.Port = port[0];

                // Invitations are queued because each can wait up to 5 s for the join reply.
                Parallel.Queue(() => InviteClient(clientServerEP));
              }
            }

            // Join on the current thread with a timeout simply waits 100 ms.
            Thread.CurrentThread.Join(100);
          }
        }
        catch(Exception)
        {
          // Any receive error closes the socket; with _Listener null, the null check above starts
          // a new one on a later call.
          if(listener != null)
            StopUdpListener();
        }
      }
      else
      {
        _Singleton.Shutdown();
      }

      Thread.CurrentThread.Join(1000);
    }

    /// <summary>
    /// Per-client loop registered by AddClient with the client ID as state. Resetting the entry to
    /// 0 makes the first round send data, and CheckClient resets it again after a successful
    /// rejoin. The loop ends when the host stops or the client is removed, and the entry is dropped
    /// on exit.
    /// </summary>
    private static void UpdateClientDataTask(object state)
    {
      var clientID = (int)state;

      try
      {
        lock(_ClientDataVersion)
          _ClientDataVersion[clientID] = 0;

        while(Started && HasClient(clientID))
        {
          var checkVersion = 0UL;

          // Cheap version check first; the full DataInformation snapshot is only built when the
          // client is behind.
          LockDataSynchronization(() => checkVersion = _DataVersion);

          var lastDataVersion = 0UL;

          lock(_ClientDataVersion)
            lastDataVersion = _ClientDataVersion[clientID];
          
          if(checkVersion > lastDataVersion)
          {
            var connection = GetClientConnection(clientID);

            // A client without a connection ends this task here.
            if(connection == null)
              return;

            var request = (Dictionary<Data.DataTypes, DateTime>)null;

            // Version and snapshot are read under one lock, so the version stored on success
            // matches exactly the data described; a change after this point leaves the client
            // behind and triggers another round.
            LockDataSynchronization
            (
              () =>
              {
                checkVersion = _DataVersion;
                request = DataInformation;
              }
            );

            // A true reply confirms the client up to checkVersion; false, which is also the value
            // on failure, sends the client through CheckClient, which removes it if it does not
            // rejoin.
            if(Request<bool>(clientID, "POS.Data.Validate_5_1_1015", request, false))
            {
              lock(_ClientDataVersion)
                _ClientDataVersion[clientID] = checkVersion;

              if(Framework.LogEnabled) Log<Host>.Information("Client data is updated", "Client: " + (connection?.RemoteServer.ToString() ?? "self") + $" (# {clientID})");
            }
            else
            {
              if(Framework.LogEnabled) Log<Host>.Error("Client is not responding to data update request", "Client: " + (connection?.RemoteServer.ToString() ?? "self") + $" (# {clientID})");

              CheckClient(clientID);
            }              
          }

          Thread.CurrentThread.Join(100);
        }
      }
      finally
      {
        lock(_ClientDataVersion)
          _ClientDataVersion.Remove(clientID);
      }
    }

    /// <summary>
    /// Set to the time of the latest pairing change or credential renewal; starts at
    /// GlobalSettings.BeginOfTime.
    /// </summary>
    public static DateTime LastClientCredentialUpdate
    {
      get;
      private set;
    }

    /// <summary>
    /// Counter read under _ClientLocker; InviteClient draws new client IDs from it.
    /// </summary>
    public static Int32 NextEmergencyModeActivationToken
    {
      get
      {
        lock(_ClientLocker)
          return ++SlaveTokenCounter;
      }
    }

    /// <summary>
    /// Retires any current session and clears every cache before logging in with the Host
    /// credential type; Started is set by the LoggedIn handler, not here. Returns false without
    /// logging in when the shop is not initialised.
    /// </summary>
    public static bool Login(string username, string password)
    {
      if(_Singleton == null)
        return false;

      lock(_LoginLocker)
      {
        RMSCommunicator.Retire();

        CacheController.ClearAll(RMSTime.BeginOfTime);

        if(!Shop.Initialised)
          return false;

        return RMSCommunicator.Login(username, password, RMS.Security.CredentialType.Host) == RMS.Security.LoginResult.Succeed;
      }
    }

    /// <summary>
    /// Returns false without retiring when the host is not started.
    /// </summary>
    public static bool Retire()
    {
      if(_Singleton == null)
        return false;

      lock(_LoginLocker)
      {
        if(!Started)
          return false;

        RMSCommunicator.Retire();
        if(Framework.LogEnabled) Log<Host>.Information("Host is retired");
        return true;
      }
    }

    /// <summary>
    /// Local endpoints are looked up as "self", the key AddClient uses for a client without a
    /// remote server.
    /// </summary>
    public static bool HasClient(IPEndPoint clientEP)
    {
      if(clientEP == null)
        return false;
        
      var endPoint = Communicator.IsLocalServer(clientEP) ? "self" : clientEP.ToString();
      
      lock(_ClientLocker)
        return _ClientEP_2_ClientID_LU.ContainsKey(endPoint);
    }

    public static bool HasClient(IPEndPoint clientEP, out int clientID)
    {
      clientID = 0;

      if(clientEP == null)
        return false;
        
      var endPoint = Communicator.IsLocalServer(clientEP) ? "self" : clientEP.ToString();

      lock(_ClientLocker)
        if(_ClientEP_2_ClientID_LU.ContainsKey(endPoint))
        {
          clientID = _ClientEP_2_ClientID_LU[endPoint];
          return true;
        }
      
      return false;
    }

    /// <summary>
    /// Returns true for a registered client even with no staff paired, leaving credential null.
    /// </summary>
    public static bool HasClient(IPEndPoint clientEP, out Staff credential)
    {
      credential = null;

      if(clientEP == null)
        return false;
        
      var endPoint = Communicator.IsLocalServer(clientEP) ? "self" : clientEP.ToString();

      lock(_ClientLocker)
        if(_ClientEP_2_ClientID_LU.ContainsKey(endPoint) && _ClientID_2_ClientInfo_LU.ContainsKey(_ClientEP_2_ClientID_LU[endPoint]))
        {
          credential = _ClientID_2_ClientInfo_LU[_ClientEP_2_ClientID_LU[endPoint]].Staff;
          return true;
        }

      return false;
    }

    public static bool HasClient(int clientID)
    {
      lock(_ClientLocker)
        return _ClientID_2_ClientInfo_LU.ContainsKey(clientID);
    }

    /// <summary>
    /// Registers a new client; IDs below 1 or already registered return false. The pairing reset
    /// through PairUp runs before the update task starts, and if it fails both new table entries
    /// are removed again.
    /// </summary>
    public static bool AddClient(int clientID, Connection connection)
    {
      if(clientID < 1)
        return false;

      lock(_ClientLocker)
        if(!_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
        {
          _ClientEP_2_ClientID_LU[connection?.RemoteServer?.ToString() ?? "self"] = clientID;
          _ClientID_2_ClientInfo_LU[clientID] = new ClientInfo()
          {
            ClientID = clientID,
            Connection = connection,
            LastRenew = DateTime.UtcNow,
            Staff = null
          };

          if(!PairUp(clientID, null))
          {
            _ClientEP_2_ClientID_LU.Remove(connection?.RemoteServer.ToString() ?? "self");
            _ClientID_2_ClientInfo_LU.Remove(clientID);

            return false;
          }

          // Starts UpdateClientDataTask for this client; it runs until the client is removed or
          // the host stops.
          _Singleton.RegisterTask(new Shark.Task(UpdateClientDataTask), clientID, false);
          if(Framework.LogEnabled) Log<Host>.Information("Client is added", "ID: " + clientID, "Address: " + (connection?.RemoteServer.ToString() ?? "self"), "Type: " + (connection ?? (object)"self"));

          return true;
        }

      return false;
    }

    /// <summary>
    /// Unpairs the client's staff, asking the client to log it out, before closing the connection
    /// and dropping both entries; if PairUp returns false the client stays registered.
    /// </summary>
    public static bool RemoveClient(int clientID)
    {
      if(clientID < 1)
        return false;

      lock(_ClientLocker)
        if(_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
        {
          // Endpoint key is computed from the connection before the entry is removed.
          var endPoint = _ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer.ToString() ?? "self";

          if(!PairUp(clientID, null))
            return false;

          _ClientID_2_ClientInfo_LU[clientID].Connection?.Close();
          _ClientID_2_ClientInfo_LU.Remove(clientID);
          _ClientEP_2_ClientID_LU.Remove(endPoint);
          if(Framework.LogEnabled) Log<Host>.Information("Client is removed", "ID: " + clientID, "Address: " + endPoint);

          return true;
        }

      return false;
    }

    /// <summary>
    /// The local client, having no remote server, is reported as loopback on the Server&lt;Fat&gt;
    /// port.
    /// </summary>
    public static IPEndPoint GetClientEndPoint(int clientID)
    {
      lock(_ClientLocker)
        if(!_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
          return null;
        else if(_ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer == null)
          return new IPEndPoint(IPAddress.Loopback, Server<Fat>.Port);
        else
          return _ClientID_2_ClientInfo_LU[clientID].Connection.RemoteServer;
    }

    public static Connection GetClientConnection(int clientID)
    {
      lock(_ClientLocker)
        return _ClientID_2_ClientInfo_LU.ContainsKey(clientID)
          ? _ClientID_2_ClientInfo_LU[clientID].Connection
          : null;
    }

    /// <summary>
    /// Returns 0 for unknown endpoints; no registered client has ID 0 since AddClient rejects IDs
    /// below 1.
    /// </summary>
    public static int GetClientID(IPEndPoint clientEP)
    {
      if(clientEP == null)
        return 0;
      
      var endPoint = Communicator.IsLocalServer(clientEP)
        ? "self"
        : clientEP.ToString();

      lock(_ClientLocker)
        return _ClientEP_2_ClientID_LU.TryGetValue(endPoint, out var clientID) ? clientID : 0;
    }

    public static int GetClientID(Staff staff)
    {
      if(staff == null)
        return 0;

      lock(_ClientLocker)
        return _StaffID_2_ClientID_LU.ContainsKey(staff.ID)
          ? _StaffID_2_ClientID_LU[staff.ID]
          : 0;
    }

    /// <summary>
    /// Moves a client to a new endpoint key: the old key comes from the connection's current
    /// RemoteServer, so it is read before RemoteServer is overwritten below.
    /// </summary>
    public static bool UpdateClient(int clientID, IPEndPoint clientEP)
    {
      if(clientEP == null)
        return false;

      lock(_ClientLocker)
        if(_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
        {
          var oldEndPoint = _ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer.ToString() ?? "self";
          var newEndPoint = Communicator.IsLocalServer(clientEP) ? "self" : clientEP.ToString();

          _ClientEP_2_ClientID_LU.Remove(oldEndPoint);
          _ClientEP_2_ClientID_LU[newEndPoint] = clientID;

          if(_ClientID_2_ClientInfo_LU[clientID].Connection != null)
            _ClientID_2_ClientInfo_LU[clientID].Connection.RemoteServer = clientEP;

          if(Framework.LogEnabled && oldEndPoint != newEndPoint)
          {
            Log<Host>.Information
            (
              "Client address is updated",
              "Client: #" + clientID,
              "Old address: " + oldEndPoint,
              "New address: " + clientEP
            );
          }

          return true;
        }      

      return false;
    }

    /// <summary>
    /// Only staff paired to a client are renewed; the client's LastRenew and
    /// LastClientCredentialUpdate get the same timestamp.
    /// </summary>
    public static void RenewCredential(Staff credential)
    {
      if(credential != null)
      {
        var now = RMSTime.UtcNow;

        lock(_ClientLocker)
        {
          if(!_StaffID_2_ClientID_LU.ContainsKey(credential.ID))
            return;
          else
            LastClientCredentialUpdate = _ClientID_2_ClientInfo_LU[_StaffID_2_ClientID_LU[credential.ID]].LastRenew = now;
        }
      }
    }

    /// <summary>
    /// Three modes. A clientID below 1 with a staff unpairs that staff wherever it is and returns
    /// whether it was paired, and with no staff returns false. A valid clientID with no staff
    /// unpairs that client's staff, asking the client to log it out, and returns true. A valid
    /// clientID with a staff makes it that client's pairing, resets its bartender view to all
    /// groups and returns true.
    /// </summary>
    public static bool PairUp(int clientID, Staff staff)
    {
      if(clientID < 1)
      {
        if(staff != null)
        {
          lock(_ClientLocker)
            if(_StaffID_2_ClientID_LU.ContainsKey(staff.ID))
            {
              clientID = _StaffID_2_ClientID_LU[staff.ID];
              var endPoint = _ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer.ToString() ?? "self";

              _StaffID_2_ClientID_LU.Remove(staff.ID);
              _ClientID_2_ClientInfo_LU[clientID].Staff = null;

              lock(_ViewingPrintingGroups)
                _ViewingPrintingGroups.Remove(staff.ID);

              LastClientCredentialUpdate = RMSTime.UniqueUtcNow;
              if(Framework.LogEnabled) Log<Host>.Information("Credential is unregistered", "Staff: #" + staff.ID, "Client: " + endPoint + $" (#{clientID})");
              return true;
            }
        }

        return false;
      }
      else
      {
        if(staff != null)
          lock(_ClientLocker)
          {
            // Staff logged in elsewhere is moved: with staff 9 held by client 5, PairUp(3, staff
            // 9) finds 5, not 3, so client 5 is asked asynchronously to log staff 9 out and loses
            // the pairing.
            if((_StaffID_2_ClientID_LU.ContainsKey(staff.ID) ? _StaffID_2_ClientID_LU[staff.ID] : clientID) != clientID)
            {
              RequestASync<bool>(_StaffID_2_ClientID_LU[staff.ID], "POS.Staff.Logout_5_0_1000", (Identifier)staff, false);

              var oldClientID = _StaffID_2_ClientID_LU[staff.ID];
              _StaffID_2_ClientID_LU.Remove(staff.ID);

              lock(_ViewingPrintingGroups)
                _ViewingPrintingGroups.Remove(staff.ID);

              if(_ClientID_2_ClientInfo_LU.ContainsKey(oldClientID))
              {
                _ClientID_2_ClientInfo_LU[oldClientID].Staff = null;
              }
            }

            // If this client holds another staff, that slot is cleared: with client 3 holding
            // staff 7, PairUp(3, staff 9) compares 7 with 9 and empties it. For an unregistered
            // clientID the comparison falls back to staff.ID and is skipped.
            if(((_ClientID_2_ClientInfo_LU.ContainsKey(clientID) ? _ClientID_2_ClientInfo_LU[clientID].Staff?.ID : staff.ID) ?? staff.ID) != staff.ID)
            {
              lock(_ViewingPrintingGroups)
                _ViewingPrintingGroups.Remove(_ClientID_2_ClientInfo_LU[clientID].Staff.ID);

              _ClientID_2_ClientInfo_LU[clientID].Staff = null;
            }

            // From here clientID must be registered, since the indexer throws KeyNotFoundException
            // otherwise.
            if(_ClientID_2_ClientInfo_LU[clientID].Staff == null)
            {
              _ClientID_2_ClientInfo_LU[clientID].Staff = staff;
              _StaffID_2_ClientID_LU[staff.ID] = clientID;
              lock(_ViewingPrintingGroups)
                _ViewingPrintingGroups[staff.ID] = 0;
              
              LastClientCredentialUpdate = _ClientID_2_ClientInfo_LU[clientID].LastRenew = RMSTime.UniqueUtcNow;

              if(Framework.LogEnabled)
              {
                var endPoint = _ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer.ToString() ?? "self";
                Log<Host>.Information("Credential is registered", "Staff: #" + staff.ID, "Client: " + endPoint + $" (#{clientID})");
              }

              return true;
            }

            // Only reached when the slot already held this same staff, so re-pairing an existing
            // pair returns true without new timestamps.
            return _ClientID_2_ClientInfo_LU[clientID].Staff.ID == staff.ID;
          }
        else
          lock(_ClientLocker)
          {
            // Unpairing by client: a client with no staff still returns true.
            var oldStaffID = _ClientID_2_ClientInfo_LU?[clientID].Staff?.ID ?? 0UL;
            if(oldStaffID > 0UL)
            {
              RequestASync<bool>(clientID, "POS.Staff.Logout_5_0_1000", new Identifier() { ID = oldStaffID }, false);

              _StaffID_2_ClientID_LU.Remove(oldStaffID);
              _ClientID_2_ClientInfo_LU[clientID].Staff = null;

              lock(_ViewingPrintingGroups)
                _ViewingPrintingGroups.Remove(oldStaffID);

              LastClientCredentialUpdate = RMSTime.UniqueUtcNow;
              if(Framework.LogEnabled) Log<Host>.Information("Client's credential is unregistered", "Client: " + (_ClientID_2_ClientInfo_LU[clientID].Connection?.RemoteServer?.ToString() ?? "self") + $" (#{clientID})", "Staff: #" + oldStaffID);
            }

            return true;
          }
      }
    }

    public static Staff GetCredential(int clientID)
    {
      if(clientID < 1)
        return null;

      lock(_ClientLocker)
        return _ClientID_2_ClientInfo_LU.TryGetValue(clientID, out var info) ? info.Staff : null;
    }

    /// <summary>
    /// Returns the staff entity only when that staff is paired to this very client; a staff logged
    /// in elsewhere yields null.
    /// </summary>
    public static Staff GetCredential(int clientID, UInt64 staffID)
    {
      if(clientID < 1)
        return null;

      lock(_ClientLocker)
        return (_StaffID_2_ClientID_LU.TryGetValue(staffID, out var ownerID) && ownerID == clientID)
          ? BusinessEntity<Staff, StaffData>.Get(staffID)
          : null;
    }

    /// <summary>
    /// Staff IDs are copied under the lock and entities are loaded after it is released, so entity
    /// lookups never hold _ClientLocker.
    /// </summary>
    public static bool HasWorkingStaffWithAllPermissions(StaffPermissions permissions)
    {
      var ids = (UInt64[])null;

      lock(_ClientLocker)
        ids = _StaffID_2_ClientID_LU.Keys.ToArray();

      foreach(var id in ids)
      {
        var staff = BusinessEntity<Staff, StaffData>.Get(id);

        if(staff != null && staff.IsAll(permissions))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Same scan as above, matching staff that have any of the permissions.
    /// </summary>
    public static bool HasWorkingStaffWithAnyPermissions(StaffPermissions permissions)
    {
      var ids = (UInt64[])null;

      lock(_ClientLocker)
        ids = _StaffID_2_ClientID_LU.Keys.ToArray();

      foreach(var id in ids)
      {
        var staff = BusinessEntity<Staff, StaffData>.Get(id);

        if(staff != null && staff.IsAny(permissions))
          return true;
      }

      return false;
    }

    /// <summary>
    /// True when a logged-in bartender views all groups or this printing group and either has no
    /// working areas or works in this table group. A null printing group gives ID 0, matching only
    /// bartenders viewing all groups; a null table group gives ID 0, matching bartenders without
    /// working areas or with an area of ID 0.
    /// </summary>
    public static bool HasWorkingBartenderViewing(PrintingGroup printingGroup, TableGroup tableGroup)
    {
      var groupID = printingGroup?.ID ?? 0;
      var tgID = tableGroup?.ID ?? 0;
      var ids = (UInt64[])null;

      lock(_ClientLocker)
        ids = _StaffID_2_ClientID_LU.Keys.ToArray();

      foreach(var id in ids)
      {
        var staff = BusinessEntity<Staff, StaffData>.Get(id);

        if(staff != null)
          if(staff.IsAny(StaffPermissions.Bartender))
          {
            var inGroup = false;

            lock(_ViewingPrintingGroups)
              if(_ViewingPrintingGroups.ContainsKey(id) && (_ViewingPrintingGroups[id] == 0 || _ViewingPrintingGroups[id] == groupID))
                inGroup = true;

            if(inGroup)
              inGroup = (staff.WorkingAreas.Length == 0) || (staff.WorkingAreas.Where(tg => tg.ID == tgID).Count() > 0);

            if(inGroup)
              return true;
          }
      }

      return false;
    }

    /// <summary>
    /// Only bartenders can register; a null group stores 0, meaning all groups. The entry is
    /// written whether or not the staff is paired, but HasWorkingBartenderViewing only looks at
    /// paired staff.
    /// </summary>
    public static bool RegisterViewingPrintingGroup(Staff staff, PrintingGroup group)
    {
      if(staff == null || !staff.IsAny(StaffPermissions.Bartender))
        return false;

      lock(_ViewingPrintingGroups)
        _ViewingPrintingGroups[staff.ID] = group == null ? 0 : group.ID;

      if(Framework.LogEnabled)
      {
        Log<Host>.Information
        (
          "Viewing printing group is registered",
          "Staff: " + staff.Name + $" (#{staff.ID})",
          "Group: " + (group == null ? "[all groups]" : $"{group.Name} (#{group.ID})")
        );
      }

      return true;
    }

    /// <summary>
    /// Fire-and-forget request to a registered client. For an unknown client the handler runs at
    /// once on the calling thread with onFailed; otherwise any result other than Succeed is
    /// reported as onFailed. The connection is read under _ClientLocker, and the request is sent
    /// after the lock is released.
    /// </summary>
    public static void RequestASync<T>(int clientID, string serviceName, object data, T onFailed = default(T), AsyncOperationCallback<T> handler = null, object state = null)
    {
      var connection = (Connection)null;

      lock(_ClientLocker)
      {
        if(!_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
        {
          handler?.Invoke(onFailed, state);
          return;
        }

        connection = _ClientID_2_ClientInfo_LU[clientID].Connection;
      }

      Communicator.RequestAsync<T>
      (
        connection,
        serviceName,
        data,
        (result, response, s) => handler?.Invoke(result == RequestResult.Succeed ? response : onFailed, state)
      );
    }

    /// <summary>
    /// Blocking form: returns onFailed for unknown clients, otherwise whatever Communicator.Request
    /// returns with onFailed as its failure value.
    /// </summary>
    public static T Request<T>(int clientID, string serviceName, object data, T onFailed = default(T))
    {
      var connection = (Connection)null;

      lock(_ClientLocker)
      {
        if(!_ClientID_2_ClientInfo_LU.ContainsKey(clientID))
          return onFailed;

        connection = _ClientID_2_ClientInfo_LU[clientID].Connection;
      }

      return Communicator.Request<T>
      (
        connection,
        serviceName,
        data,
        onFailed
      );
    }

    /// <summary>
    /// Rejoin check over the client's existing connection, serialised per endpoint. It waits up to
    /// 5 s in 100 ms steps; only a successful true reply keeps the client and resets its data
    /// version to 0, so UpdateClientDataTask sends the data information again. Any other outcome
    /// removes the client.
    /// </summary>
    public static bool CheckClient(int clientID)
    {
      var connectionLocker = (Object)null;
      var endPoint = GetClientEndPoint(clientID)?.ToString();

      if(endPoint == null)
        return false;

      lock(_ClientLocker)
      {
        if(!_EndPointLockers.ContainsKey(endPoint))
          _EndPointLockers[endPoint] = new Object();
          
        connectionLocker = _EndPointLockers[endPoint];
      }

      lock(connectionLocker)
      {
        var startTime = DateTime.UtcNow;

        // The join request carries the later of the last-modified times of orders and ordered
        // items: if orders changed at t1 and items at a later t2, t2 is sent.
        var asoState = Communicator.RequestAsync<bool>
        (
          GetClientConnection(clientID),
          "POS.Client.Join_5_0_1000",
          new HostJoinRequest
          (
            IPAddress.Loopback,
            Server<Fat>.Port,
            new[] { POS.Business.SynchronizedEntity<OrderData>.LastDataModifiedUtc, POS.Business.SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc }.Max(),
            !RMSCommunicator.IsEmergencySubstitute,
            clientID,
            RMSCommunicator.PrimarySessionID
          )
        );

        while(!asoState.IsCompleted && (DateTime.UtcNow - startTime).TotalMilliseconds <= 5000)
          Thread.CurrentThread.Join(100);

        if(asoState.IsSucceed && (asoState.Response is bool) && (bool)asoState.Response)
        {
          lock(_ClientDataVersion)
            _ClientDataVersion[clientID] = 0;

          return true;
        }

        if(Framework.LogEnabled) Log<Host>.Warning("Client #" + clientID + " is not active");

        RemoveClient(clientID);
        return false;
      }
    }

    /// <summary>
    /// Handles one UDP announcement. A known endpoint that passes CheckClient keeps its ID;
    /// otherwise a new ID is drawn and a join request goes to the announced endpoint, waiting up to
    /// 5 s for a true reply before registering the client.
    /// </summary>
    public static bool InviteClient(IPEndPoint clientServerEP)
    {
      if(clientServerEP == null)
        return false;

      if(!Started)
        return false;

      var connectionLocker = (Object)null;
      var endPoint = clientServerEP.ToString();

      lock(_ClientLocker)
      {
        if(!_EndPointLockers.ContainsKey(endPoint))
          _EndPointLockers[endPoint] = new Object();

        connectionLocker = _EndPointLockers[endPoint];
      }

      lock(connectionLocker)
      {
        // A failed check has already removed the old registration, so the client rejoins below
        // under a new ID.
        if(HasClient(clientServerEP, out int clientID) && CheckClient(clientID))
          return true;

        if(Framework.LogEnabled) Log<Host>.Information("Client detected", "Address: " + clientServerEP);

        clientID = NextEmergencyModeActivationToken;
        var startTime = DateTime.UtcNow;
        var connection = (Connection)null;
        var asoState = Communicator.RequestAsync<bool>
        (
          clientServerEP,
          "POS.Client.Join_5_0_1000",
          new HostJoinRequest
          (
            IPAddress.Loopback,
            Server<Fat>.Port,
            new[] { POS.Business.SynchronizedEntity<OrderData>.LastDataModifiedUtc, POS.Business.SynchronizedEntity<OrderedItemData>.LastDataModifiedUtc }.Max(),
            !RMSCommunicator.IsEmergencySubstitute,
            clientID,
            RMSCommunicator.PrimarySessionID
          ),
          out connection
        );

        while(!asoState.IsCompleted && (DateTime.UtcNow - startTime).TotalMilliseconds <= 5000)
          Thread.CurrentThread.Join(100);

        if(asoState.IsSucceed && (asoState.Response is bool) && (bool)asoState.Response)
        {
          // Setting RemoteServer to the announced endpoint makes AddClient key the client by the
          // same text HasClient looks up on the next announcement.
          if(connection != null)
            connection.RemoteServer = clientServerEP;

          return AddClient(clientID, connection);
        }

        if(Framework.LogEnabled) Log<Host>.Information("Client refused join request", "Address: " + clientServerEP);

        // A refused or unanswered join closes the connection opened for it.
        connection?.Close();
        return false;
      }
    }

    #region Private

    /// <summary>
    /// Per-client record; a null Connection marks the local client, logged and keyed as "self".
    /// </summary>
    private class ClientInfo
    {
      public int ClientID
      {
        get;
        set;
      }

      public Staff Staff
      {
        get;
        set;
      }

      public Connection Connection
      {
        get;
        set;
      }

      public DateTime LastRenew
      {
        get;
        set;
      }
    }

    #endregion

    #region IAutomation support

    /// <summary>
    /// IAutomation members forward to the Worker base implementations.
    /// </summary>
    bool IAutomation.IsRunning => base.IsRunning;
    void IAutomation.Start() => base.Start();
    void IAutomation.Stop() => base.Stop();

    #endregion
  }
}
