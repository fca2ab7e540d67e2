using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Shark.Net.Data;
using Shark.Net.Protocols;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.Net
{
	/// <summary>
	/// Represents a connection between network applications
	/// </summary>
	/// <typeparam name="T">Type of the used network's protocol</typeparam>
	public sealed class Connection<T> : Connection where T : NetworkProtocol, new()
	{
		/// <summary>
		/// The parameterless form builds a fresh protocol instance, which the new() constraint
		/// makes possible; the other form lets the caller supply a configured one.
		/// </summary>
		public Connection() : base( new T() ) { }
		public Connection( T protocol ) : base( protocol ) { }

		/// <summary>
		/// Gets current used protocol of the connection
		/// </summary>
		public T Protocol { get { return (T)base.Protocol; } }
	}
}
