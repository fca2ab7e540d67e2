using Shark.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Shark.Runtime
{
    /// <summary>
    /// Operates tasks queue and thread management.
    /// </summary>
    /// <remarks>
    /// <para>An operator spawns only one minimum worker thread and create required number of thread up to the maximum to process queued task and release when tasks are processed.</para>
    /// <para>The thread creation and termination is determined by two threshods; each has its maximum number of iteration count. If there are greater tasks which are ready to be proceed comparing to previous iteration, and there are tasks to be proceed in waiting queue, the master will increase the thread counter. If the counter reaches the threshold, it creates new worker thread. If there are neither tasks to be proceeded nor task to process, it increases the thread termination counter. If it this also reaches the threshold, the thread automatically releases the resources and exits.</para>
    /// </remarks>
    public class Operator
    {
        /// <summary>
        /// Delayed entry: a task together with the earliest UTC time it may move to the waiting
        /// queue.
        /// </summary>
        private struct TaskInfo
        {
            public TaskState TaskState;
            public DateTime InvocationTime;
        }

        private class OperatorWorker : Worker
        {
            public List<TaskInfo> PendingQueue = new List<TaskInfo>();
            public Queue<TaskState> WaitingQueue = new Queue<TaskState>();

            /// <summary>
            /// Measured in operator loop passes, each about TaskSleepInterval long.
            /// </summary>
            public int ThreadCreationThreshold { get; set; } = 20;
            public int ThreadTerminationThreshold { get; set; } = 100;
            /// <summary>
            /// Caps processor threads; the operator task itself is not counted in this limit.
            /// </summary>
            public uint MaxNumberOfThreads { get; set; } = 2;

            protected sealed override void Initialise()
            {
                // Set before the operator task is registered, so Queue stops spinning as soon as
                // Start returns.
                IsMainThreadRunning = true;
                RegisterTask(new Task(_Operator), null, false);
            }

            public bool IsMainThreadRunning = false;

            /// <summary>
            /// Master loop: moves due tasks from pending to waiting, adds processors when the
            /// waiting backlog does not shrink, and exits after a long idle stretch.
            /// </summary>
            private void _Operator(object state)
            {
                IEnumerable<TaskInfo> _PendingQueue;

                var _SameCount = 0;
                var _IdleCount = 0;
                var _PreviousWaitingCount = 0;

                while (IsRunning && !IsStopping)
                {
                    lock (PendingQueue)
                    {
                        // Swaps the pending list out under its lock, so Queue can add new entries
                        // while this pass runs.
                        _PendingQueue = PendingQueue.ToArray();
                        PendingQueue.Clear();
                    }

                    _PendingQueue = _PendingQueue.OrderBy(i => i.InvocationTime);

                    var _Now = DateTime.UtcNow;

                    foreach (var _TaskInfo in _PendingQueue)
                    {
                        // Entries not yet due go back into the pending list for a later pass.
                        if (_TaskInfo.InvocationTime > _Now)
                            lock (PendingQueue)
                                PendingQueue.Add(_TaskInfo);
                        else
                            lock (WaitingQueue)
                                WaitingQueue.Enqueue(_TaskInfo.TaskState);
                    }

                    int _WaitingCount;

                    lock (WaitingQueue)
                        _WaitingCount = WaitingQueue.Count;

                    // TaskCount includes the operator, so TaskCount - 1 is the number of
                    // processors. A flat or growing backlog for ThreadCreationThreshold passes
                    // adds one more processor; at 20 passes of 1 ms that is about 20 ms.
                    if (_WaitingCount > 0 && _WaitingCount >= _PreviousWaitingCount && TaskCount - 1 < MaxNumberOfThreads)
                    {
                        // When no processor exists yet, one is created at once so that work is
                        // never stranded.
                        if (TaskCount == 1 || ++_SameCount >= ThreadCreationThreshold)
                        {
                            RegisterTask(new Task(_Processor), null, false);

                            _SameCount = 0;
                        }
                    }
                    else
                        _SameCount = 0;

                    _PreviousWaitingCount = _WaitingCount;

                    // Idle counting only starts after every processor has exited, meaning
                    // TaskCount is 1.
                    if (_WaitingCount + _PendingQueue.Count() == 0 && TaskCount == 1)
                    {
                        if (++_IdleCount >= ThreadTerminationThreshold)
                        {
                            // Rechecks under both locks so that a task queued during the idle
                            // countdown is not left behind when the loop exits.
                            lock (PendingQueue)
                            lock (WaitingQueue)
                                if (PendingQueue.Count + WaitingQueue.Count == 0)
                                {
                                    // Cleared while the pending lock is held, so a concurrent
                                    // Queue either sees false and waits or adds its entry before
                                    // this check.
                                    IsMainThreadRunning = false;

                                    return;
                                }
                        }
                    }
                    else
                        _IdleCount = 0;

                    Thread.CurrentThread.Join(Workers.TaskSleepInterval);
                }
            }

            /// <summary>
            /// Processor loop: takes one waiting task per pass and exits after
            /// ThreadTerminationThreshold empty passes in a row.
            /// </summary>
            private void _Processor(object state)
            {
                var _IdleCount = 0;

                while (IsRunning && !IsStopping)
                {
                    TaskState _TaskInfo;

                    lock (WaitingQueue)
                    {
                        _TaskInfo = WaitingQueue.Count > 0 ? WaitingQueue.Dequeue() : null;
                    }

                    if (_TaskInfo == null)
                    {
                        if (++_IdleCount >= ThreadTerminationThreshold)
                            return;
                    }
                    else
                    {
                        _IdleCount = 0;

                        _RunTask(_TaskInfo);
                    }

                    Thread.CurrentThread.Join(Workers.TaskSleepInterval);
                }
            }

            /// <summary>
            /// Runs one task and reports start, success or failure on its state; aborts are not
            /// logged but still mark failure.
            /// </summary>
            private static void _RunTask(TaskState info)
            {
                try
                {
                    info.NotifyStart(Thread.CurrentThread);
                    info.Task(info.State);
                    info.NotifySuccess();
                }
                catch (Exception e)
                {
                    if (!(e is ThreadAbortException))
                    {
                        if (Framework.LogEnabled)
                            Log<Operator>.Error("Error detected while processing task", "Task: " + info.Task.Method.Name, "Error: " + e.Message, e.StackTrace);
                    }

                    info.NotifyFailure(e);
                }
            }
        }

        /// <summary>
        /// Each Operator owns one worker; the operator task and the processors are all tasks on it.
        /// </summary>
        private OperatorWorker _Worker = new OperatorWorker();

        /// <summary>
        /// Gets or sets the number of iteration required before a worker thread is created.
        /// </summary>
        public int ThreadCreationThreshold
        {
            get { return _Worker.ThreadCreationThreshold; }
            set { _Worker.ThreadCreationThreshold = value; }
        }

        /// <summary>
        /// Gets or sets the number of iteration required before a worker thread is terminated.
        /// </summary>
        public int ThreadTerminationThreshold
        {
            get { return _Worker.ThreadTerminationThreshold; }
            set { _Worker.ThreadTerminationThreshold = value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of thread can be created.
        /// </summary>
        public uint MaxNumberOfThreads
        {
            get { return _Worker.MaxNumberOfThreads; }
            set { _Worker.MaxNumberOfThreads = value; }
        }

        /// <summary>
        /// Gets the number of thread, currently created.
        /// </summary>
        public int ThreadCount
        {
            // Subtracts the operator task; clamped to 0 when the worker has no tasks.
            get { return Math.Max(0, _Worker.TaskCount - 1); }
        }

        /// <summary>
        /// Gets the number of pending task.
        /// </summary>
        public int PendingTaskCount
        {
            get { lock (_Worker.PendingQueue) { return _Worker.PendingQueue.Count; } }
        }

        /// <summary>
        /// Gets the number of waiting but not executing task.
        /// </summary>
        public int WaitingTaskCount
        {
            get { lock (_Worker.WaitingQueue) { return _Worker.WaitingQueue.Count; } }
        }

        /// <summary>
        /// Gets the number of tasks.
        /// </summary>
        public int TaskCount
        {
            get { return PendingTaskCount + WaitingTaskCount; }
        }

        /// <summary>
        /// Delayed form: the task waits in the pending list until invocationTimeUtc passes, and the
        /// operator moves it on its next pass.
        /// </summary>
        public TaskState Queue(Task task, object state, DateTime invocationTimeUtc)
        {
            if (task == null)
                throw new ArgumentNullException();

            var _Info = new TaskInfo() { TaskState = new TaskState(task, state, false), InvocationTime = invocationTimeUtc };

            var _IsRunning = false;

            lock (_Worker.PendingQueue)
            {
                _Worker.PendingQueue.Add(_Info);

                // Read under the same lock the operator uses when it decides to exit, so the two
                // cannot pass each other.
                _IsRunning = _Worker.IsMainThreadRunning;
            }

            // While the worker runs but its operator loop has exited, waits in 10 ms steps until
            // the worker stops, then starts it again.
            while (!_IsRunning && _Worker.IsRunning)
                Thread.CurrentThread.Join(10);

            if (!_Worker.IsRunning)
                _Worker.Start();

            return _Info.TaskState;
        }

        public TaskState Queue(Task task, object state)
        {
            if (task == null)
                throw new ArgumentNullException();

            var _Info = new TaskState(task, state, false);

            var _IsRunning = false;

            lock (_Worker.WaitingQueue)
            {
                _Worker.WaitingQueue.Enqueue(_Info);

                _IsRunning = _Worker.IsMainThreadRunning;
            }

            while (!_IsRunning && _Worker.IsRunning)
                Thread.CurrentThread.Join(10);

            if (!_Worker.IsRunning)
                _Worker.Start();

            return _Info;
        }

        public TaskState Queue(Task task)
        {
            return Queue(task, null);
        }

        /// <summary>
        /// Needs an Action as state; Queue(Action) guarantees that.
        /// </summary>
        private void _ActionInvoker(object state)
        {
            (state as Action)();
        }

        public TaskState Queue(Action action)
        {
            if (action == null)
                throw new ArgumentNullException();

            return Queue(new Task(_ActionInvoker), action);
        }

        public TaskState Queue(Action action, DateTime invocationTimeUtc)
        {
            if (action == null)
                throw new ArgumentNullException();

            return Queue(new Task(_ActionInvoker), action, invocationTimeUtc);
        }
    }
}
