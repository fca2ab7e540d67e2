/*
 * Runs the listener lifecycle for Server<T>. Initialise registers _MaintainTcpListenerTask, which
 * binds a TcpListener on the current port while none exists and, if binding fails, shuts down and
 * moves to the next entry of Ports. Once listening, it keeps an accept pending, and the accept
 * callback re-arms itself before passing the socket to _StartConnection. Accepted connections live
 * in _ManagedConnections, with ManagedConnectionCount kept in step under the same lock, and their
 * Closed or Destroyed events remove them. After ServerIdleTimeout without activity, an optional
 * loopback connection checks the listener and resets it on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Shark.Components;
using Shark.Net.Data;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.Net
{
	/// <summary>
	/// Represents an TCP-based server making decision whether a connection should be accepted or not
	/// </summary>
	/// <typeparam name="T">Type of protocol uses the current network</typeparam>
	public sealed partial class Server<T> : Worker, IAutomation where T : NetworkProtocol, new()
	{
		/// <summary>
		/// Initializes the server
		/// </summary>
		protected override void Initialise()
		{
			RegisterTask( _MaintainTcpListenerTask, null, true );
		}

		/// <summary>
		/// Closes the server
		/// </summary>
		protected sealed override void Shutdown()
		{
			try
			{
				if ( _Listener != null )
					_Listener.Stop();
			}
			catch ( SocketException ) { }
			finally
			{
				// Clearing the listener makes the next run of the maintenance task bind a new one.
				_Listener = null;

				// A snapshot is iterated because Close can raise Closed, whose handler removes the
				// connection from this same set under the same reentrant lock.
				lock ( _ManagedConnections )
					foreach ( Connection connection in _ManagedConnections.ToArray() )
						connection.Close();

				Log.Write( this, LogType.Debug, "Server is stopped" );
			}
		}

		#region Server maintainance

		private static void _MaintainTcpListenerTask( object state )
		{
			if ( _Listener == null )
			{
				if ( Server<T>.Ports.Length != 0 )
				{
					Exception _exception = null;

					try
					{
						_Listener = new TcpListener( IPAddress.Any, Server<T>.Port );
						_Listener.Start();
					}
					catch ( SocketException x1 ) { _exception = x1; }
					catch ( ObjectDisposedException x2 ) { _exception = x2; }
					finally
					{
						if ( _exception != null )
						{
							lock ( Communicator._RunningServers )
								Communicator._RunningServers.Remove( Server<T>.Port );

							Log.Write( _Singleton, LogType.Error, "Server failed to listen on port " + Server<T>.Port );
							_Singleton.Shutdown();

							lock ( Server<T>.Ports )
							{
								// Round-robin example: with Ports {8080, 8081, 8082} and _Index 2,
								// (2 + 1) % 3 gives 0, so the next attempt uses 8080. The check
								// above keeps Ports.Length nonzero here.
								Server<T>._Index = (Server<T>._Index + 1) % Server<T>.Ports.Length;
								Server<T>.Port = Server<T>.Ports[Server<T>._Index];
							}
						}
						else
						{
							lock ( Communicator._RunningServers )
								Communicator._RunningServers.Add( Server<T>.Port );

							Log.Write( _Singleton, LogType.Debug, "Server is started", "Port: " + Server<T>.Port );
						}
					}
				}
			}
			else
			{
				// Accept and handle new connection

				if ( !Server<T>.IsAcceptingSocket )
				{
					try
					{
						// The flag is set before the call so later task runs do not start a second
						// accept. Each listed exception clears it so a later run can retry.
						Server<T>.IsAcceptingSocket = true;
						_Listener.BeginAcceptSocket( new AsyncCallback( _BeginAcceptSocketCallback ), _Listener );
					}
					catch ( SocketException ) { Server<T>.IsAcceptingSocket = false; }
					catch ( ObjectDisposedException ) { Server<T>.IsAcceptingSocket = false; }
					catch ( InvalidOperationException ) { Server<T>.IsAcceptingSocket = false; }
				}

				// Checking the accepting state

				if ( Server<T>.IsTimeout && Server<T>.LoopbackTestEnabled )
				{
					// The loopback attempt counts as activity on success, which restarts the idle
					// timer. On failure, Shutdown clears the listener, so the next run rebinds.
					var connection = _CreateConnection();

					// Reset if loopback testing fails
					if ( !connection.Open( IPAddress.Loopback, Server<T>.Port ) )
					{
						_Singleton.Shutdown();
					}
					else
					{
						connection.Close();
						Server<T>.LastActiveUtc = DateTime.UtcNow;
					}
				}
			}

			// Give processor for other threads
			Thread.CurrentThread.Join( 1000 );
		}

		private static void _BeginAcceptSocketCallback( IAsyncResult result )
		{
			Socket socket = null;

			try { socket = ( result.AsyncState as TcpListener ).EndAcceptSocket( result ); }
			catch ( Exception )
			{
				if ( socket != null )
					socket.Close();

				return;
			}
			finally
			{
				try
				{
					// This runs even when EndAcceptSocket threw, so one failed accept does not
					// stop the listener accepting later sockets.
					Server<T>.IsAcceptingSocket = true;
					( result.AsyncState as TcpListener ).BeginAcceptSocket( new AsyncCallback( _BeginAcceptSocketCallback ), result.AsyncState );
				}
				catch ( SocketException ) { Server<T>.IsAcceptingSocket = false; }
				catch ( ObjectDisposedException ) { Server<T>.IsAcceptingSocket = false; }
				catch ( InvalidOperationException ) { Server<T>.IsAcceptingSocket = false; }
			}

			Server<T>._StartConnection( socket );
		}

		private static void _StartConnection( Socket socket )
		{
			Connection<T> connection = null;

			try
			{
				if ( socket?.Connected ?? false )
				{
					var _remote = socket.RemoteEndPoint;

					// The capacity check and the insert share one lock, so concurrent callbacks
					// cannot exceed the limit. For example, with a limit of 100 and 100 tracked
					// connections, connection stays null and the socket is closed below.
					lock ( Server<T>._ManagedConnections )
						if ( Server<T>._ManagedConnections.Count < Server<T>.MaxConcurrentConnections )
						{
							connection = _CreateConnection();
							Server<T>._ManagedConnections.Add( connection );
							Server<T>.ManagedConnectionCount++;
						}

					if ( connection != null )
					{
						// Handlers are attached before Handle, so a connection that closes during
						// Handle is still removed from the set.
						connection.Closed += _ConnectionEndedOrDestroyedHandler;
						connection.Destroyed += _ConnectionEndedOrDestroyedHandler;

						if ( !connection.Handle( socket ) )
						{
							Log.Write( _Singleton, LogType.Warning, "Connection will be terminated", "Remote: " + _remote, "Reason: Failed to start a connection" );

							// Handlers are detached first so the removal and decrement below
							// happen only here and not again through the events.
							connection.Closed -= _ConnectionEndedOrDestroyedHandler;
							connection.Destroyed -= _ConnectionEndedOrDestroyedHandler;

							lock ( Server<T>._ManagedConnections )
							{
								Server<T>._ManagedConnections.Remove( connection );
								Server<T>.ManagedConnectionCount--;
							}

							socket.Close();
						}
					}
					else
					{
						Log.Write( typeof( T ), LogType.Warning, "Connection will be terminated", "Remote: " + _remote, "Reason: Limitation of concurrent connection is reach" );
						socket.Close();
					}
				}
				else
				{
					Log.Write( _Singleton, LogType.Warning, "Connection will be terminated", "Reason: Socket is not connected" );
					socket?.Close();
				}
			}
			catch ( Exception x )
			{
				Log.Write( _Singleton, LogType.Warning, "Connection will be terminated", "Error: " + x.Message, x.StackTrace );

				if ( connection != null )
				{
					connection.Closed -= _ConnectionEndedOrDestroyedHandler;
					connection.Destroyed -= _ConnectionEndedOrDestroyedHandler;

					lock ( Server<T>._ManagedConnections )
					{
						Server<T>._ManagedConnections.Remove( connection );
						Server<T>.ManagedConnectionCount--;
					}

					connection.Close();
				}

				socket?.Close();
			}

			// Every accepted socket, including rejected ones, refreshes the activity time, which
			// postpones the loopback check.
			Server<T>.LastActiveUtc = DateTime.UtcNow;
		}

		private static Connection<T> _CreateConnection()
		{
			var connection = new Connection<T>();

			connection.IdleTimeout = Server<T>.ConnectionIdleTimeout;
			// LocalServer is null when no listener exists yet.
			connection.Protocol.LocalServer = _Listener?.LocalEndpoint as IPEndPoint;

			return connection;
		}

		private static void _ConnectionEndedOrDestroyedHandler( object sender, ConnectionClosedEventArgs args )
		{
			// Detaching both handlers means the set removal and count decrement run at most once,
			// even if the connection later raises the other event.
			if ( sender != null )
			{
				( sender as Connection ).Closed -= _ConnectionEndedOrDestroyedHandler;
				( sender as Connection ).Destroyed -= _ConnectionEndedOrDestroyedHandler;

				lock ( Server<T>._ManagedConnections )
				{
					Server<T>._ManagedConnections.Remove( sender as Connection<T> );
					Server<T>.ManagedConnectionCount--;
				}
			}
		}

		#endregion
	}
}
