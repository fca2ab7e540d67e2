namespace POS.UI
{
	/// <summary>
	/// Specifies a value to describe current status of user interface.
	/// </summary>
	public enum UIInitializationMessages
	{
		/// <summary>
		/// The no state.
		/// </summary>
		None,
		/// <summary>
		/// POS is starting up.
		/// </summary>
		StartingUp,
		/// <summary>
		/// Initial data synchronization with, neither client nor host, but rather the server.
		/// </summary>
		SynchronizingDataWithServer,
		/// <summary>
		/// Data synchronization with host
		/// </summary>
		SynchronizingDataWithHost,
		/// <summary>
		/// Host is running as proxy.
		/// </summary>
		HostIsRunning,
		/// <summary>
		/// Acquiring credentail from server.
		/// </summary>
		AcquiringCredentialFromServer,
		/// <summary>
		/// Searching for a host.
		/// </summary>
		SearchingForHost,
		// The names the app's loading screen uses for the same messages.
		Waiting = None,
		Initializing = StartingUp,
		SynchronizingWithServer = SynchronizingDataWithServer,
		SynchronizingWithHost = SynchronizingDataWithHost,
		StartWorking = HostIsRunning,
		LoggingIn = AcquiringCredentialFromServer,
		WaitingForHost = SearchingForHost
	}
}
