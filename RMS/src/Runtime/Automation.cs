using System;
using System.Linq;
using System.Threading.Tasks;
using RMS.Common;
using RMS.Data;
using Shark;
using System.Threading;
using ProtoBuf;
using RMS.Runtime;
using Shark.Components;
using Shark.Runtime;
using Shark.Net;
using RMS.Net;

namespace RMS.Runtime
{
	/// <summary>
	/// Namespaces keys in the shared string cache: plain state keys get "rms-state:", and per-type
	/// keys get "rms-type:&lt;type&gt;[:&lt;id&gt;]:&lt;name&gt;".
	/// </summary>
	public class RMSStateCache<T> : Cache<String, T>
	{
		static RMSStateCache()
		{
			UseFileInformation = false;
		}

		private RMSStateCache() { }

		public static new T Retrive(String index, T onFailed)
		{
			// A null or empty index returns the fallback without touching the cache.
			if (String.IsNullOrEmpty(index))
				return onFailed;

			return Cache<String, T>.Retrive("rms-state:" + index, onFailed);
		}

		public static new String[] Indexes
		{
			get
			{
				// Strips the 10-character "rms-state:" prefix from every key, so all keys seen
				// here are assumed to carry that prefix.
				return Cache<String, T>.Indexes
					.Select((i) => i.Substring(10))
					.ToArray();
			}
		}

		public static new T Retrive(String index)
		{
			if (String.IsNullOrEmpty(index))
				return default(T);

			return Cache<String, T>.Retrive("rms-state:" + index);
		}

		public static new bool Update(String index, T data)
		{
			if (String.IsNullOrEmpty(index))
				return false;

			return Cache<String, T>.Update("rms-state:" + index, data);
		}

		public static new bool Update(String index, T data, DateTime lastModifiedUtc)
		{
			if (String.IsNullOrEmpty(index))
				return false;

			return Cache<String, T>.Update("rms-state:" + index, data, lastModifiedUtc);
		}

		public static new bool HasEntry(string index)
		{
			return Cache<String, T>.HasEntry("rms-state:" + index);
		}

		public static new DateTime GetLastModifiedUtc(string index)
		{
			return Cache<String, T>.GetLastModifiedUtc("rms-state:" + index);
		}

		public static new DateTime GetLastModifiedUtc(string index, DateTime onFailed)
		{
			return Cache<String, T>.GetLastModifiedUtc("rms-state:" + index, onFailed);
		}

		public static T Retrive<TOwner>(TOwner owner, string name, T onFailed)
			where TOwner : IUniqueID
		{
			// When owner is null, the ":<id>" part is left out, so the key matches the owner-less
			// overload for the same type and name.
			return Cache<String, T>.Retrive("rms-type:" + typeof(TOwner).FullName + ((owner != null) ? (":" + owner.ID) : "") + ":" + name, onFailed);
		}

		public static new T Retrive<TOwner>(TOwner owner, string name)
			where TOwner : IUniqueID
		{
			return Cache<String, T>.Retrive("rms-type:" + typeof(TOwner).FullName + ((owner != null) ? (":" + owner.ID) : "") + ":" + name);
		}

		public static new T Retrive<TOwner>(string name, T onFailed)
		{
			return Cache<String, T>.Retrive("rms-type:" + typeof(TOwner).FullName + ":" + name, onFailed);
		}

		public static new T Retrive<TOwner>(string name)
		{
			return Cache<String, T>.Retrive("rms-type:" + typeof(TOwner).FullName + ":" + name);
		}

		public static bool Update<TOwner>(TOwner owner, string name, T data, DateTime lastModifiedUtc)
			where TOwner : IUniqueID
		{
			return Cache<String, T>.Update("rms-type:" + typeof(TOwner).FullName + ((owner != null) ? (":" + owner.ID) : "") + ":" + name, data, lastModifiedUtc);
		}

		public static bool Update<TOwner>(TOwner owner, string name, T data)
			where TOwner : IUniqueID
		{
			return Cache<String, T>.Update("rms-type:" + typeof(TOwner).FullName + ((owner != null) ? (":" + owner.ID) : "") + ":" + name, data);
		}

		public static bool Update<TOwner>(string name, T data)
		{
			return Cache<String, T>.Update("rms-type:" + typeof(TOwner).FullName + ":" + name, data);
		}
	}

	/// <summary>
	/// Server-synchronised clock: an anchor time plus a stopwatch, persisted to the state cache so
	/// it survives restarts.
	/// </summary>
	public class RMSTime : Worker, IAutomation
	{

		private static global::System.Diagnostics.Stopwatch TimeCounter = null;
		private static Object _GeneralTimeLocker = new Object();
		private static Object _UniqueTimeLocker = new Object();
		/// <summary>
		/// Stays at BeginOfTime until the server replies or cached state is loaded; UtcNow reports
		/// BeginOfTime until then.
		/// </summary>
		private static DateTime _TimeAnchor = GlobalSettings.BeginOfTime;
		private static DateTime _LastSynced = GlobalSettings.BeginOfTime;
		private static DateTime _LastSaved = GlobalSettings.BeginOfTime;
		private static DateTime _LastUtcNow = GlobalSettings.BeginOfTime;
		private static DateTime _LastUniqueUtcNow = GlobalSettings.BeginOfTime;

		public static DateTime BeginOfTime
		{
			get { return GlobalSettings.BeginOfTime; }
		}

		public static DateTime UtcNow
		{
			get
			{
				lock (_GeneralTimeLocker)
				{
					// we must remove the milliseconds
					// so that clients request time within 10ms intervals from server and get the same result
					// and thus cache the dataset or not request it anymore

					var now = (TimeCounter != null) ? (_TimeAnchor + TimeCounter.Elapsed) : BeginOfTime;

					// this means the '_LastUtcNowCounter' has entered the next millisecond
					// and we have to update the '_LastUtcNow' as well
					if (now > _LastUtcNow)
					{
						// the system time has been synced(advanced) and is
						// beyond the current cached time, so we cache it for consistency
						_LastUtcNow = now;
					}

					// Truncates to a 10 ms step, for example 12:00:00.437 becomes 12:00:00.430.
					return _LastUtcNow.AddTicks(-(_LastUtcNow.Ticks % (10 * TimeSpan.TicksPerMillisecond)));
				}
			}
		}


		/// <summary>
		/// Returns strictly increasing values, waiting in 5 ms steps until the 10 ms truncated
		/// clock moves past the last value handed out.
		/// </summary>
		public static DateTime UniqueUtcNow
		{
			get
			{
				// make sure the UniqueTime is larger than the utcNow
				lock (_UniqueTimeLocker)
				{
					while (_LastUniqueUtcNow >= RMSTime.UtcNow)
						Thread.CurrentThread.Join(5);

					_LastUniqueUtcNow = RMSTime.UtcNow;

					return _LastUniqueUtcNow;
				}
			}
		}

		/// <summary>
		/// Uses the untruncated cached time, so the result has full tick resolution, unlike UtcNow.
		/// </summary>
		public static ulong TicksFromBeginOfTime
		{
			get
			{
				lock (_GeneralTimeLocker)
				{
					var now = (TimeCounter != null) ? (_TimeAnchor + TimeCounter.Elapsed) : BeginOfTime;

					// this means the '_LastUtcNowCounter' has entered the next millisecond
					// and we have to update the '_LastUtcNow' as well
					if (now > _LastUtcNow)
					{
						// the system time has been synced(advanced) and is
						// beyond the current cached time, so we cache it for consistency
						_LastUtcNow = now;
					}

					var ts = _LastUtcNow - BeginOfTime;

					return (ulong)ts.Ticks;
				}
			}
		}

		public static bool Cached
		{
			get { return _LastSaved > BeginOfTime; }
		}

		public static bool Synchronized
		{
			// Counts as synchronised only after the clock has started and has synced with the
			// server within the last 30 minutes.
			get { return RMSTime.UtcNow != BeginOfTime && (RMSTime.UtcNow - _LastSynced).TotalMinutes <= 30; }
		}

		protected override void Initialise()
		{
			// update the time every 1000 ms
			base.RegisterTask(new global::Shark.Task(TimeUpdatingTask), null, true);
		}

		protected override void Startup()
		{
			lock (_GeneralTimeLocker)
			{
				// Restores the saved clock; "utc-now:sys" holds the wall clock at save time, so
				// the difference is the time spent offline.
				_LastSaved = _TimeAnchor = RMSStateCache<DateTime>.Retrive<RMSTime>("utc-now:rms", BeginOfTime);
				var offTime = DateTime.UtcNow - RMSStateCache<DateTime>.Retrive<RMSTime>("utc-now:sys", DateTime.UtcNow);

				if (_TimeAnchor > BeginOfTime)
				{
					// if the time offset is positive and has been within a reasonable interval,
					// we have to take elapsed time from last session while the TimeWorker was OFF
					if (offTime.TotalMilliseconds > 0 && offTime.TotalHours < 12)
						_TimeAnchor += offTime;

					_LastUtcNow = _TimeAnchor;
					TimeCounter = new global::System.Diagnostics.Stopwatch();
					TimeCounter.Start();
				}
			}
		}

		protected override void Shutdown()
		{
			lock (_GeneralTimeLocker)
			{

				// save the UTC time in RMSStateCache
				if (TimeCounter != null)
				{
					// stop the counter, but keep the value, because we can't save anything while time worker is off
					TimeCounter.Stop();

					// Saving both values together lets the next Startup measure the offline gap.
					RMSStateCache<DateTime>.Update<RMSTime>("utc-now:rms", RMSTime.UtcNow);
					RMSStateCache<DateTime>.Update<RMSTime>("utc-now:sys", DateTime.UtcNow);
				}

			}
		}

		private static void TimeUpdatingTask(Object state)
		{
			// first synchronize the time with server and loop until time is correct
			if (RMSTime.UtcNow == BeginOfTime || (RMSTime.UtcNow - _LastSynced).TotalMinutes > 30)
			{
				// Returns BeginOfTime when the request fails, and that value is then ignored.
				var time = RMSCommunicator.Request<string, System.DateTime>("RMS:Time", null, RMSTime.BeginOfTime);
				if (time > BeginOfTime)
				{
					lock (_GeneralTimeLocker)
					{
						if (TimeCounter == null)
						{
							_LastUtcNow = _TimeAnchor = time;
							TimeCounter = new global::System.Diagnostics.Stopwatch();
							TimeCounter.Start();
						}

						// if the advanced time is larger than current RMS time, advance the anchor and ignore delays
						else if (time > RMSTime.UtcNow)
						{
							_LastUtcNow = _TimeAnchor = time;

							TimeCounter.Reset();
							TimeCounter.Start();
						}
					}

					_LastSynced = RMSTime.UtcNow;
				}
			}

			// If the stopwatch ever reports negative elapsed time, the clock is re-anchored at the
			// last value handed out so it does not move backwards.
			if (TimeCounter != null && TimeCounter.Elapsed.TotalMilliseconds < 0)
			{
				lock (_GeneralTimeLocker)
				{
					_TimeAnchor = _LastUtcNow;

					TimeCounter.Reset();
					TimeCounter.Start();
				}
			}

			// save the time into RMSStateCache every second
			if ((RMSTime.UtcNow - _LastSaved).TotalSeconds >= 1)
			{
				// _LastSaved advances only when both writes succeed, so a failed save is retried
				// on the next tick.
				if (
					RMSStateCache<DateTime>.Update<RMSTime>("utc-now:rms", RMSTime.UtcNow) &&
					RMSStateCache<DateTime>.Update<RMSTime>("utc-now:sys", DateTime.UtcNow)
				)
				{
					_LastSaved = RMSTime.UtcNow;
				}
			}

			// Sets the one-second pace between runs of this task.
			Thread.CurrentThread.Join(1000);
		}

		bool IAutomation.IsRunning
		{
			get { return base.IsRunning; }
		}

		void IAutomation.Start() { base.Start(); }
		void IAutomation.Stop() { base.Stop(); }
	}
}
