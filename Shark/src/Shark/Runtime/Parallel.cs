using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Shark.Runtime
{
    /// <summary>
    /// Provides parallel methods.
    /// </summary>
    public static class Parallel
    {
        /// <summary>
        /// Worker for directly started tasks that run on their own thread outside the queue.
        /// </summary>
        private class ParallelWorker : Worker
        {
            public TaskState Start(Task task, object state, bool isRepeating)
            {
                if (task == null)
                    throw new ArgumentNullException();

                TaskState _State = null;

                if (task != null)
                {
                    // Starts the worker only when the new task is still waiting, meaning no
                    // running thread has picked it up.
                    _State = RegisterTask(task, state, isRepeating);

                    if (_State.IsWaiting)
                        Start();
                }

                return _State;
            }
        }

        private static ParallelWorker _Worker = new ParallelWorker();

        /// <summary>
        /// Thread limits come from stored state with defaults of 100 threads, creation after 10
        /// passes, and termination after 50.
        /// </summary>
        private static Operator _Operator = new Operator()
        {
            MaxNumberOfThreads = StoredStates.GetUInt32(typeof(Parallel), "max-number-of-queue-processing-threads", 100),

            ThreadCreationThreshold = StoredStates.GetInt32(typeof(Parallel), "queue-processing-thread-creation-threshold", 10),
            ThreadTerminationThreshold = StoredStates.GetInt32(typeof(Parallel), "queue-processing-thread-termination-threshold", 50),
        };

        /// <summary>
        /// Gets or sets maximum number of threads, allowed to be created.
        /// </summary>
        [Utilities.GUISupport("Settings", "Max number of queue processing threads", "Max number of threads, allowed to be created to process queued tasks.")]
        public static uint MaxNumberOfQueueProcessingThreads
        {
            get { return _Operator.MaxNumberOfThreads; }
            set
            {
                // Applied to the running operator at once and also persisted.
                _Operator.MaxNumberOfThreads = value;

                StoredStates.Set(typeof(Parallel), "max-number-of-queue-processing-threads", value);
            }
        }

        /// <summary>
        /// Gets or sets the threshold, used to determine the need of queue processing thread creation.
        /// </summary>
        [Utilities.GUISupport("Settings", "Thread creation threshold", "Threshold, used to determine the need of queue processing thread creation.")]
        public static int QueueProcessingThreadCreationThreshold
        {
            get { return _Operator.ThreadCreationThreshold; }
            set
            {
                _Operator.ThreadCreationThreshold = value;

                StoredStates.Set(typeof(Parallel), "queue-processing-thread-creation-threshold", value);
            }
        }

        /// <summary>
        /// Gets or sets the threshold, used to determine the need of queue processing thread termination.
        /// </summary>
        [Utilities.GUISupport("Settings", "Thread termination threshold", "Threshold, used to determine the need of queue processing thread termination.")]
        public static int QueueProcessingThreadTerminationThreshold
        {
            get { return _Operator.ThreadTerminationThreshold; }
            set
            {
                _Operator.ThreadTerminationThreshold = value;

                StoredStates.Set(typeof(Parallel), "queue-processing-thread-termination-threshold", value);
            }
        }

        /// <summary>
        /// Gets number of tasks, which is not ready to be proceed.
        /// </summary>
        [Utilities.GUISupport("Information", "Number of pending tasks", "Number of queued tasks, which are not ready to be proceed.")]
        public static int PendingTaskCount
        {
            get { return _Operator.PendingTaskCount; }
        }

        /// <summary>
        /// Gets number of tasks, which are waiting to be proceed.
        /// </summary>
        [Utilities.GUISupport("Information", "Number of waiting tasks", "Number of queued tasks, which are waiting to be proceed.")]
        public static int WaitingTaskCount
        {
            get { return _Operator.WaitingTaskCount; }
        }

        /// <summary>
        /// Gets number of processing threads created.
        /// </summary>
        [Utilities.GUISupport("Information", "Number of threads", "Number of threads, created to process queued tasks")]
        public static int ProcessingThreadCount
        {
            get { return _Operator.ThreadCount; }
        }

        /// <summary>
        /// Queues a task to be processed at specific time.
        /// </summary>
        /// <param name="task">The task to be proceed.</param>
        /// <param name="state">The state to be passed to the task.</param>
        /// <param name="invocationTimeUtc">The utc time to proceed the task.</param>
        /// <remarks>
        /// <para>The task will not be proceed at specific time. This method just delays the task queue normal procedure.</para>
        /// </remarks>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Queue(Task task, object state, DateTime invocationTimeUtc)
        {
            return _Operator.Queue(task, state, invocationTimeUtc);
        }

        /// <summary>
        /// Queues a task to be processed.
        /// </summary>
        /// <param name="task">The task to be proceed.</param>
        /// <param name="state">The state to be passed to the task.</param>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Queue(Task task, object state)
        {
            return _Operator.Queue(task, state);
        }

        /// <summary>
        /// Queues a action.
        /// </summary>
        /// <param name="action">Action to queue.</param>
        /// <param name="invocationTimeUtc">The time to run.</param>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Queue(Action action, DateTime invocationTimeUtc)
        {
            return _Operator.Queue(action, invocationTimeUtc);
        }

        /// <summary>
        /// Queues a action.
        /// </summary>
        /// <param name="action">Action to queue.</param>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Queue(Action action)
        {
            return _Operator.Queue(action);
        }

        /// <summary>
        /// Starts a task as a worker thread task.
        /// </summary>
        /// <param name="task">The task to be proceed.</param>
        /// <param name="state">The state to be passed to the task.</param>
        /// <param name="isRepeating">Whether the task will repeat until someone stops it.</param>
        /// <exception cref="ArgumentNullException"><paramref name="task"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Start(Task task, object state, bool isRepeating)
        {
            return _Worker.Start(task, state, isRepeating);
        }

        private static void _ActionInvoker(object state)
        {
            (state as Action)();
        }

        /// <summary>
        /// Starts a task as a worker thread task.
        /// </summary>
        /// <param name="action">The action to be proceed.</param>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is a null reference (<c>Nothing</c> in Visual Basic).</exception>
        public static TaskState Start(Action action)
        {
            return _Worker.Start(_ActionInvoker, action, false);
        }

        /// <summary>
        /// Applies function to all elements of the source list.
        /// </summary>
        /// <typeparam name="T">Type of the objects</typeparam>
        /// <param name="source">Source list to be applied.</param>
        /// <param name="body">Function to invoke.</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> body)
        {
            // The counter tracks queued items that have not finished; the finally block decrements
            // it even when the body throws.
            object locker = new object();

            int count = 0;

            // The source is walked on the calling thread; only the bodies run on the queue.
            using (var _Enumerator = source.GetEnumerator())
            {
                while (_Enumerator.MoveNext())
                {
                    // Copied into a local so each closure captures its own element.
                    T _Current = _Enumerator.Current;

                    lock (locker)
                        count++;

                    // Exceptions from the body are not rethrown to the caller; the queue logs them
                    // and marks the task failed.
                    Queue(() =>
                    {
                        try { body?.Invoke(_Current); }
                        finally
                        {
                            lock (locker)
                                count--;
                        }
                    });
                }
            }

            // Blocks until every body has finished, polling every TaskSleepInterval ms; if called
            // from inside a queued task it also holds that processor thread while it waits.
            while (count > 0)
                Thread.CurrentThread.Join(Workers.TaskSleepInterval);
        }

        /// <summary>
        /// Applies function from integer range.
        /// </summary>
        /// <param name="fromInclusive">Starting value.</param>
        /// <param name="toExclusive">Ending value.</param>
        /// <param name="body">Function to apply.</param>
        public static void For(int fromInclusive, int toExclusive, Action<int> body)
        {
            object locker = new object();

            int count = 0;

            // Counts down when from is greater than to, for example For(5, 2) visits 5, 4, 3;
            // equal bounds visit nothing.
            var _Step = (fromInclusive < toExclusive) ? 1 : -1;

            for (var _Index = fromInclusive; _Step > 0 ? _Index < toExclusive : _Index > toExclusive; _Index += _Step)
            {
                // Copy of the index so each closure sees its own value, not the final loop value.
                var _Current = _Index;

                lock (locker)
                    count++;

                Queue(() =>
                {
                    try { body?.Invoke(_Current); }
                    finally
                    {
                        lock (locker)
                            count--;
                    }
                });
            }

            while (count > 0)
                Thread.CurrentThread.Join(Workers.TaskSleepInterval);
        }
    }
}
