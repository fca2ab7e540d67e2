using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Shark.Components;
using Shark.Net.Data;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.Net
{
	/// <summary>
	/// Represents an TCP-based server
	/// </summary>
	/// <typeparam name="T">Type of protocol uses the current network</typeparam>
	public sealed partial class Server<T> : Worker, IAutomation where T : NetworkProtocol, new()
	{
		private static TcpListener _Listener = null;
		/// <summary>
		/// The single instance behind all static members; the private constructor means nothing
		/// else can create one.
		/// </summary>
		private static Server<T> _Singleton = new Server<T>();
		private static int _Index = 0;
		private static HashSet<Connection<T>> _ManagedConnections = new HashSet<Connection<T>>();
		/// <summary>
		/// Both idle timeouts are in milliseconds and default to 30 seconds; all settings are
		/// stored per protocol type T.
		/// </summary>
		private static int _ServerIdleTimeout = StoredStates.GetInt32<T>( "idle-timeout", 30_000 );
		private static int _ConnectionIdleTimeout = StoredStates.GetInt32<T>( "connection-idle-timeout", 30_000 );
		private static uint _MaxConcurrentConnections = StoredStates.GetUInt32<T>( "max-concurrent-connections", 100u );
		private static bool _LoopbackTestEnabled = StoredStates.GetBool<T>( "loopback-test-enabled", true );
		private static int[] _Ports = new int[0];

		/// <summary>
		/// Event raises whenever server's TCP listener is recieving timeout and not accepting any connection
		/// </summary>
		public static ServerResetEventHandler Reset;

		private Server() { }

		/// <summary>
		/// Gets or sets ports, used to open new TCP listener if current TCP listener is fail to work properly
		/// </summary>
		[GUISupport( "Settings", "Ports", "Listenable ports of the server" )]
		public static int[] Ports
		{
			get { return _Ports; }
			set
			{
				// The server is stopped and the old ports are unregistered before the new ones are
				// set, so no port keeps a connection creator from the previous list.
				_Singleton.Stop();

				foreach ( var _port in _Ports )
					lock ( Communicator._ConnectionCreators )
						Communicator._ConnectionCreators.Remove( _port );

				// Null is stored as an empty array, so that Ports is never null; an empty list
				// leaves the server stopped and unregistered.
				_Ports = value == null ? new int[ 0 ] : value;
				foreach ( int _port in _Ports )
					Communicator._ConnectionCreators[ _port ] = _CreateConnection;

				if ( value != null && value.Length > 0 )
				{
					// A new list always starts from its first port.
					_Index = 0;
					Server<T>.Port = _Ports[ _Index ];

					Automations.Register( _Singleton );
					if ( Framework.IsRunning )
						_Singleton.Start();
				}
			}
		}

		/// <summary>
		/// Gets the last time the server had activity
		/// </summary>
		[GUISupport( "Information", "Last active time", "Last time the server had activity (in GMT+0 time zone)" )]
		public static DateTime LastActiveUtc { get; private set; } = DateTime.UtcNow;

		/// <summary>
		/// Gets the port on which the server is listening
		/// </summary>
		[GUISupport( "Information", "Port", "Port on which server's TCP listener is listening" )]
		public static int Port { get; private set; }

		/// <summary>
		/// Gets the time spent without doing any activity
		/// </summary>
		[GUISupport( "Information", "Idle time", "Eslapsed time, during which the server is staying idle" )]
		public static TimeSpan IdleTime { get { return DateTime.UtcNow - LastActiveUtc; } }

		/// <summary>
		/// Gets a value indicating whether the server is idling or not
		/// </summary>
		[GUISupport( "Information", "Is timeout", "Indicates, whether the sever is staying idle for too long" )]
		public static bool IsTimeout { get { return IdleTime.TotalMilliseconds > Server<T>.ServerIdleTimeout; } }

		/// <summary>
		/// Gets a value indicating whether the server is accepting new connections or not
		/// </summary>
		[GUISupport( "Information", "Is listening", "Indicates whether current server is listening" )]
		public static bool IsAcceptingSocket { get; private set; } = false;

		/// <summary>
		/// Gets a value indicating whether the server is running or not
		/// </summary>
		[GUISupport( "Information", "Is running", "Indicates whether current server is running" )]
		public static bool IsRunning { get { return (((Worker) _Singleton)?.IsRunning ?? false) && _Listener != null; } }

		/// <summary>
		/// Gets copy of active connections
		/// </summary>
		public static Connection<T>[] ManagedConnections
		{
			get
			{
				lock ( _ManagedConnections )
				{
					// A copy taken under the lock, so callers can enumerate it while connections
					// come and go.
					var connections = new Connection<T>[ _ManagedConnections.Count ];
					_ManagedConnections.CopyTo( connections );
					return connections;
				}
			}
		}

		/// <summary>
		/// Gets the number of active connections
		/// </summary>
		[GUISupport( "Information", "Managed connection count", "Number of currently managed connections" )]
		public static int ManagedConnectionCount { get; private set; } = 0;

		/// <summary>
		/// Gets or sets a value, that determines how long the server will be allowed to stay idling before timing out.
		/// If the server is staying idle for longer than the value of this property, the server will test its TCP listener
		/// state and could trigger Reset event in case the TCP listener is not working.
		/// </summary>
		[GUISupport( "Configuration", "Server Idle timeout", "Gets or sets a value, in miliseconds, that determines how long the server will be allowed to stay idling before timing out. If the server is staying idle for longer than the value of this property, the server will test its TCP listener state and could trigger Reset event in case the TCP listener is not working." )]
		public static int ServerIdleTimeout
		{
			get { return _ServerIdleTimeout; }
			set
			{
				_ServerIdleTimeout = value;
				StoredStates.Set<T>( "idle-timeout", value );
			}
		}

		/// <summary>
		/// Gets or sets a value, that determines how long a connection will stay idling before timing out.
		/// </summary>
		[GUISupport( "Configuration", "Connection idle timeout", "Gets or sets a value, in milisecondes, that determines how long a connection will stay idling before timing out." )]
		public static int ConnectionIdleTimeout
		{
			get { return _ConnectionIdleTimeout; }
			set
			{
				_ConnectionIdleTimeout = value;
				StoredStates.Set<T>( "connection-idle-timeout", value );
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of allowable connections
		/// </summary>
		[GUISupport( "Configuration", "Maximum concurrent connections", "Maximum number of allowable active connections at one time" )]
		public static uint MaxConcurrentConnections
		{
			get { return _MaxConcurrentConnections; }
			set
			{
				_MaxConcurrentConnections = value;
				StoredStates.Set<T>( "max-concurrent-connections", value );
			}
		}

		/// <summary>
		/// Gets or sets a value, that determine whether the server could trigger Reset event or not in case its TCP listener is not working
		/// </summary>
		[GUISupport( "Configuration", "Use loopback test", "Determines should the server use loopback connection to test its tcp listener state or not" )]
		public static bool LoopbackTestEnabled
		{
			get { return _LoopbackTestEnabled; }
			set
			{
				_LoopbackTestEnabled = value;
				StoredStates.Set<T>( "loopback-test-enabled", value );
			}
		}

		/// <summary>
		/// Explicit implementations expose the Worker's instance lifecycle through IAutomation,
		/// since the public static IsRunning hides the inherited one.
		/// </summary>
		bool IAutomation.IsRunning => base.IsRunning;
		void IAutomation.Start() => base.Start();
		void IAutomation.Stop() => base.Stop();
	}
}
