using System.Collections.Generic;
using System.Linq;

namespace Shark
{
    /// <summary>
    /// Provides functionality to manage worker.
    /// </summary>
    [Shark.Utilities.GUISupport("Framework Manager", "Worker Manager", "Manages workers and provides information about workers")]
    public sealed class Workers
    {
        /// <summary>
        /// Registry of every worker instance; all public readers lock this list and copy it before
        /// iterating, so any code that adds or removes entries must take the same lock.
        /// </summary>
        internal static List<Worker> InstantiatedWorkers = new List<Worker>();

        /// <summary>
        /// Gets all workers currently instantiated.
        /// </summary>
        public static Worker[] All
        {
            get { lock (InstantiatedWorkers) { return InstantiatedWorkers.ToArray(); } }
        }

        /// <summary>
        /// Gets all workers, currently running.
        /// </summary>
        public static Worker[] RunningWorkers
        {
            get
            {
                // Works on a snapshot from All, so a worker starting or stopping during the loop
                // cannot invalidate the enumeration.
                var _Workers = All;
                var _List = new List<Worker>();

                foreach (var _Worker in _Workers)
                    if (_Worker.IsRunning)
                        _List.Add(_Worker);

                return _List.ToArray();
            }
        }

        /// <summary>
        /// Loaded once from stored state when the class is first touched; 10000 ms is used when
        /// nothing has been stored.
        /// </summary>
        static private int _StopTimeout = Runtime.StoredStates.GetInt32<Workers>("stop-timeout", 10000);

        /// <summary>
        /// Gets or sets the stop timeout, in miliseconds, which determines how long a stopping worker will wait for its tasks to finish their works before forcibly stop them.
        /// </summary>
        [Utilities.GUISupport("Worker settings", "Stop timeout", "Gets or sets the stop timeout, in miliseconds, which determines how long a stopping worker will wait for its tasks to finish their works before forcibly stop them.")]
        public static int StopTimeout
        {
            get { return _StopTimeout; }
            set
            {
                // Zero, negative or unchanged values are ignored silently, so the stored value is
                // only rewritten on a real change.
                if (value > 0 && value != _StopTimeout)
                {
                    _StopTimeout = value;

                    Runtime.StoredStates.Set<Workers>("stop-timeout", value);
                }
            }
        }

        /// <summary>
        /// Defaults to 1 ms; the task queue loops and the parallel helpers sleep this long between
        /// polls, so raising it slows every queue round trip.
        /// </summary>
        static private int _TaskSleepInterval = Runtime.StoredStates.GetInt32<Workers>("task-sleep-interval", 1);

        /// <summary>
        /// Gets or sets the task sleep interval, in miliseconds, which determines how long a repeating task will be put to sleep between each routine.
        /// </summary>
        [Utilities.GUISupport("Worker settings", "Task sleep interval", "Gets or sets the task sleep interval, in miliseconds, which determines how long a repeating task will be put to sleep between each routine.")]
        public static int TaskSleepInterval
        {
            get { return _TaskSleepInterval; }
            set
            {
                // Same rule as the stop timeout: only positive, changed values are kept and
                // persisted.
                if (value > 0 && value != _TaskSleepInterval)
                {
                    _TaskSleepInterval = value;

                    Runtime.StoredStates.Set<Workers>("task-sleep-interval", value);
                }
            }
        }

        /// <summary>
        /// Gets whether there is a running worker or not.
        /// </summary>
        public static bool HasRunningWorker
        {
            get
            {
                // Returns on the first running worker found in the snapshot; an empty registry
                // yields false.
                var _Workers = All;

                foreach (var _Worker in _Workers)
                    if (_Worker.IsRunning)
                        return true;

                return false;
            }
        }

        /// <summary>
        /// Gets the number of running worker.
        /// </summary>
        [Utilities.GUISupport("Information", "Number of running workers", "Gets the number of running worker.")]
        public static int RunningWorkerCount
        {
            get
            {
                // Counts over a snapshot, so the result can be stale by the time the caller reads
                // it.
                var _Workers = All;

                var _Count = 0;

                foreach(var _Worker in _Workers)
                    if(_Worker.IsRunning)
                        _Count++;

                return _Count;
            }
        }

        public Workers() { }
    }
}
