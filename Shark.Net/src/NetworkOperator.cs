using System;
using System.Collections.Generic;
using Shark.Runtime;
using Shark.Utilities;

namespace Shark.Net
{
	/// <summary>
	/// Provides and manages resrouces for networking operations.
	/// </summary>
	[GUISupport( "Networking", "Network Operator", "Provides and manages resrouces for networking operations." )]
	public static class NetworkOperator
	{
		/// <summary>
		/// Three separate pools keep request processing, socket I/O and connection checking from
		/// starving one another; all are built in the static constructor before any member is used.
		/// </summary>
		private static Operator _OperatorPR;
		private static Operator _OperatorIO;
		private static Operator _OperatorCK;

		/// <summary>
		/// Gets the number of I/O threads created
		/// </summary>
		[GUISupport( "I/O Operations", "Thread count", "Number of threads, created for data receiving/sending operations." )]
		public static int IOThreadCount { get { return _OperatorIO.ThreadCount; } }

		/// <summary>
		/// Gets the number of checker threads created
		/// </summary>
		[GUISupport( "Checking Operations", "Thread count", "Number of threads, created for checking connections state." )]
		public static int CheckerThreadCount { get { return _OperatorCK.ThreadCount; } }

		/// <summary>
		/// Gets the number of request processor threads created
		/// </summary>
		[GUISupport( "Processing Operations", "Thread count", "Number of threads, created for processing requests." )]
		public static int ProcessorThreadCount { get { return _OperatorPR.ThreadCount; } }

		/// <summary>
		/// Gets the number of pending I/O tasks waiting to be done
		/// </summary>
		[GUISupport( "I/O Operations", "Queue length", "Number of I/O tasks, which are waiting to be proceed." )]
		public static int QueuedOperatorCount { get { return _OperatorIO.WaitingTaskCount; } }

		/// <summary>
		/// Gets the number of pending connections waiting for checking or state updating
		/// </summary>
		[GUISupport( "Checking Operations", "Waiting Queue length", "Number of connection state checking tasks, which are waiting to be proceed." )]
		public static int QueuedCheckerCount { get { return _OperatorCK.WaitingTaskCount; } }

		/// <summary>
		/// Gets the number of pending connections waiting for checking or state updating that are not ready to be checked or updated
		/// </summary>
		[GUISupport( "Checking Operations", "Pending Queue length", "Number of connection state checking tasks, which are not ready to be proceed." )]
		public static int WaitingCheckerCount { get { return _OperatorCK.PendingTaskCount; } }

		/// <summary>
		/// Gets the number of pending connections waiting for processing
		/// </summary>
		[GUISupport( "Processing Operations", "Queue length", "Number of request processing tasks, which are waiting to be proceed." )]
		public static int QueuedProcessorCount { get { return _OperatorPR.WaitingTaskCount; } }

		/// <summary>
		/// Queues socket send or receive work on the I/O pool.
		/// </summary>
		internal static void EnqueueIO( Action action )
		{
			_OperatorIO.Queue( action );
		}

		/// <summary>
		/// The checker runs no earlier than the given UTC time; until then it counts toward
		/// WaitingCheckerCount rather than QueuedCheckerCount.
		/// </summary>
		internal static void EnqueueChecker( Action checker, DateTime timeUtc )
		{
			_OperatorCK.Queue( checker, timeUtc );
		}

		internal static void EnqueueProcessor( Action action )
		{
			_OperatorPR.Queue( action );
		}

		/// <summary>
		/// Gets or sets a value, used to determine the need of processing thread creation
		/// </summary>
		[GUISupport( "Settings", "Thread creation threshold", "Threshold, used to determine the need of processing thread creation" )]
		public static int ThreadCreationThreshold
		{
			get { return _OperatorPR.ThreadCreationThreshold; }
			set
			{
				// One threshold is shared by all three pools, so setting it overwrites each pool's
				// value and stores a single key that all three read at startup.
				_OperatorPR.ThreadCreationThreshold =
				_OperatorIO.ThreadCreationThreshold =
				_OperatorCK.ThreadCreationThreshold = value;

				// The value is persisted so the next process start picks it up in the static
				// constructor.
				StoredStates.Set( typeof( NetworkOperator ), "thread-creation-threshold", value );
			}
		}

		/// <summary>
		/// Gets or sets a value, used to determine the need of idling thread termination
		/// </summary>
		[GUISupport( "Settings", "Thread termination threshold", "Threshold, used to determine the need of processing thread termination" )]
		public static int ThreadTerminationThreshold
		{
			get { return _OperatorPR.ThreadTerminationThreshold; }
			set
			{
				_OperatorPR.ThreadTerminationThreshold =
				_OperatorIO.ThreadTerminationThreshold =
				_OperatorCK.ThreadTerminationThreshold = value;

				StoredStates.Set( typeof( NetworkOperator ), "thread-termination-threshold", value );
			}
		}

		/// <summary>
		/// Gets or sets maximum number of threads, allowed to be created for data receiving/sending operations
		/// </summary>
		[GUISupport( "Settings", "Maximum I/O threads", "Maximum number of threads, allowed to be created for data receiving/sending operations" )]
		public static uint MaxNumberOfIOThreads
		{
			get { return _OperatorIO.MaxNumberOfThreads; }
			set
			{
				// The I/O pool's limit is stored under "max-number-of-operator-threads", the key
				// the static constructor reads for _OperatorIO.
				_OperatorIO.MaxNumberOfThreads = value;
				StoredStates.Set( typeof( NetworkOperator ), "max-number-of-operator-threads", value );
			}
		}

		/// <summary>
		/// Gets or sets maximum number of threads, allowed to be created for checking connections state
		/// </summary>
		[GUISupport( "Settings", "Maximum checker threads", "Maximum number of threads, allowed to be created for checking connections state" )]
		public static uint MaxNumberOfCheckerThreads
		{
			get { return _OperatorCK.MaxNumberOfThreads; }
			set
			{
				_OperatorCK.MaxNumberOfThreads = value;
				StoredStates.Set( typeof( NetworkOperator ), "max-number-of-checker-threads", value );
			}
		}

		/// <summary>
		/// Gets or sets maximum number of threads, allowed to be created for processing requests
		/// </summary>
		[GUISupport( "Settings", "Maximum processor threads", "Maximum number of threads, allowed to be created for processing requests" )]
		public static uint MaxNumberOfProcessorThreads
		{
			get { return _OperatorPR.MaxNumberOfThreads; }
			set
			{
				_OperatorPR.MaxNumberOfThreads = value;
				StoredStates.Set( typeof( NetworkOperator ), "max-number-of-processor-threads", value );
			}
		}

		/// <summary>
		/// Stored settings win over the defaults: up to 100 processor threads, 100 I/O threads and
		/// 10 checker threads, with thresholds of 20 for creation and 100 for termination on every
		/// pool.
		/// </summary>
		static NetworkOperator()
		{
			_OperatorPR = new Operator()
			{
				MaxNumberOfThreads		 = StoredStates.GetUInt32( typeof( NetworkOperator ), "max-number-of-processor-threads", 100u ),
				ThreadCreationThreshold	 = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-creation-threshold", 20 ),
				ThreadTerminationThreshold = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-termination-threshold", 100 ),
			};

			_OperatorIO = new Operator()
			{
				MaxNumberOfThreads		 = StoredStates.GetUInt32( typeof( NetworkOperator ), "max-number-of-operator-threads", 100u ),
				ThreadCreationThreshold	 = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-creation-threshold", 20 ),
				ThreadTerminationThreshold = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-termination-threshold", 100 ),
			};

			_OperatorCK = new Operator()
			{
				MaxNumberOfThreads		 = StoredStates.GetUInt32( typeof( NetworkOperator ), "max-number-of-checker-threads", 10u ),
				ThreadCreationThreshold	 = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-creation-threshold", 20 ),
				ThreadTerminationThreshold = StoredStates.GetInt32 ( typeof( NetworkOperator ), "thread-termination-threshold", 100 ),
			};
		}
	}
}
