using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Shark.Utilities;

namespace Shark
{
	/// <summary>
	/// A performance of a number of tasks.
	/// </summary>
	/// <remarks>
	/// A worker are started, stopped by Workers module automatically. A worker can also be managed by Automation module.
	/// </remarks>
	/// <seealso cref="Worker.RegisterTask"/>
	/// <seealso cref="Worker.Start"/>
	/// <seealso cref="Worker.Stop"/>
	public abstract class Worker
	{
		#region For starting, stopping and sleeping

		[GUISupport("Information", "Running", "Indicates whether the worker is started and has running tasks")]public bool IsRunning{ get; private set; }
		
		[GUISupport("Information", "Starting", "Indicates whether thee worker is on starting process")]public bool IsStarting{ get; private set; }

		[GUISupport("Information", "Stopping", "Indicates whether the worker is on stopping process")]public bool IsStopping{ get; private set; }

		#endregion

		private HashSet<TaskState> _Tasks = new HashSet<TaskState>();
		
		[GUISupport("Information", "Number of Threads", "Number of tasks, registered to be proceed by the worker")]
		public int TaskCount
		{
			// Counts tasks still registered; a task is removed when its thread finishes, whether
			// it succeeded, failed or was aborted.
			get{ lock(_Tasks) return _Tasks.Count; }
		}

		/// <summary>
		/// Determine whether the worker is managed by <see cref="Automations"/> or not
		/// </summary>
		public bool IsAutomation{ get{ return Automations.IsRegistered(this); } }
		
		public Worker()
		{
			// Every instance, even one never started, is added to the global list and kept alive
			// by it.
			lock(Workers.InstantiatedWorkers) Workers.InstantiatedWorkers.Add(this);
		}

		/// <summary>
		/// Raise events for Workers module
		/// </summary>
		private void _Log(LogType type, params string[] messages)
		{
			Log.Write(IsAutomation? typeof(Automations): typeof(Workers), type, messages);
		}
		
		/// <summary>
		/// Running handling process in target thread
		/// </summary>
		/// <param name="parameter">TaskState</param>
		private void _TaskHandler(object parameter)
		{
			try
			{
				TaskState state = (TaskState)parameter;
				state.NotifyStart(Thread.CurrentThread);	// Assign thread to the task state

				_Log(LogType.Information, "Task is started","Instance: "+this, "Task: "+state.Task.Method.Name);

				// State(s) is repeatable
				bool repeature = false;
				do
				{
					state.Task(state.State);
					// Sleeps only between repeats; a sleep interval of 0 or less makes repeating
					// tasks loop with no pause.
					if (state.IsRepeatable && !IsStopping && Workers.TaskSleepInterval > 0) Thread.CurrentThread.Join(Workers.TaskSleepInterval);
					// IsStopping is read once per pass, so a stop request takes effect only after
					// the current run and sleep finish.
					repeature = state.IsRepeatable && !IsStopping;
				}
				while (repeature);

				// Save state of task state
				state.NotifySuccess();
			}
			catch (ThreadAbortException e)
			{
				// Reached when Stop aborts the thread; the abort is rethrown automatically at the
				// end of this catch.
				TaskState state = (TaskState)parameter;
				_Log(LogType.Warning, "Task is aborted", "Instance: "+this, $"Task: {state.Task.Method.Name}");
				state.NotifyFailure(e);
			}
			catch (Exception e)
			{
				// Handle error detected
				TaskState state = (TaskState)parameter;
				this._Log(LogType.Error, "Error detected", "Instance: "+this, "Operation: Task processing", $"Task: {state.Task.Method.Name}", "Error: "+e.Message, e.StackTrace);

				// Save state of task state
				state.NotifyFailure(e);
			}
			finally
			{
				// Removal and the empty check share the lock, so exactly one finishing task runs
				// Shutdown when the last task ends.
				lock(_Tasks)
				{
					TaskState state = (TaskState)parameter;
					_Tasks.Remove(state);
					_Log(LogType.Information, "Task is stopped", "Instance: "+this, $"Task: {state.Task.Method.Name}");

					// Reset flag if no tasks avaiable
					if (_Tasks.Count == 0)
					{
						// Shutdown & reset flags
						try{ Shutdown(); }
						catch(Exception e)
						{
							_Log(LogType.Error, "Error detected", "Instance: "+this, "Operation: Shutting down", $"Error: {e.Message}", e.StackTrace);
						}
						// IsRunning is cleared even if Shutdown throws; Stop polls this flag to
						// know the worker ended on its own.
						IsRunning = false; 
						_Log(LogType.Information, "Instance is stopped", "Instance: "+this);
					}
				}
			}
		}

		/// <summary>
		/// Register a task to be executed by this worker
		/// </summary>
		/// <param name="task">The task to execute</param>
		/// <param name="state">Option parameter for executed task. The parameter will be passed to "task" during execution.</param>
		/// <param name="isRepeating">Reapeat executing "task"</param>
		/// <seealso cref="TaskState"/>
		protected TaskState RegisterTask(Task task, object state, bool isRepeating)
		{
			// lock(this) serialises registration against Start and Stop, which take the same lock.
			lock(this)
			{
				if (task == null) throw new ArgumentNullException(nameof(task));

				TaskState tState = new TaskState(task, state, isRepeating);
				bool added = false;

				lock(_Tasks) 
				{
					try
					{
						// If the worker is not running, the task is only stored and is started
						// later by Start.
						if (IsRunning)
						{
							Thread thread = new Thread(_TaskHandler);
							thread.IsBackground = true;
							thread.Start(tState);
						}

						added = true;
					}
					catch(Exception e)
					{
						Log.Write(IsAutomation? typeof(Automations): typeof(Workers), LogType.Error, "Error detected", "Instance: "+this, "Operation: Task starting up", $"Task: {task.Method.Name}", "Error:"+e.Message, e.StackTrace);
						tState.NotifyFailure(e);
					}
					finally
					{
						// A task whose thread failed to start is not stored and is returned
						// already failed.
						if (added){
							_Tasks.Add(tState);
						}
					}
				}

				return tState;
			}
		}

		/// <summary>
		/// Register a task that this worker repeats until it stops
		/// </summary>
		protected TaskState RegisterTask(Task task)
		{
			return RegisterTask(task, null, true);
		}

		/// <summary>
		/// Start the worker
		/// </summary>
		/// <seealso cref="Worker.Stop"/>
		public void Start()
		{
			lock(this)
			{
				// Abort if this worker is running
				if (IsRunning || IsStarting) return;

				lock(_Tasks)
				{
					// IsStarting stays true through Initialise and Startup and is reset in finally
					// on every early return.
					IsStarting = true;
					try
					{
						_Log(LogType.Information, "Starting an instance", "Instance: "+this);

						// Run initialisation operation
						try{ Initialise(); }
						catch(Exception e)
						{ 
							_Log(LogType.Error, "Error detected","Instance: "+this, "Operation: Initializing", "Error: "+e.Message, e.StackTrace);
							// An Initialise failure stops the start: Startup is not called and no
							// task is started.
							return;
						}

						// Start-up handler
						try{ Startup(); }
						catch(Exception e)
						{
							_Log(LogType.Error, "Error detected", "Instance: "+this, "Operation: Starting up", $"Error: {e.Message}", e.StackTrace);
							return;
						}
						
						// A worker with no tasks is never marked running, so Stop on it returns at
						// once.
						if(_Tasks.Count == 0)
						{
							_Log(LogType.Warning, "Instance has no tasks", "Instance: "+this);
							return;
						}

						foreach(var state in _Tasks)
						{
							try
							{
								// Set running flag before the task runs, since its loop may
								// test it at once
								IsRunning = true;

								// Start this task in a background thread
								Thread thread = new Thread(_TaskHandler);
								thread.IsBackground = true;
								thread.Start(state);
							}
							catch(Exception e)
							{
								// Handle error event...
								_Log(LogType.Error, "Error detected", "Instance: "+this, "Operation: Task starting up", $"Task: {state.Task.Method.Name}", "Error: "+e.Message, e.StackTrace);
							}
						}
					}
					finally
					{
						IsStarting = false;
					}
				}
			}
		}

		/// <summary>
		/// Stop the worker
		/// </summary>
		/// <seealso cref="Worker.Start"/>
		public void Stop()
		{
			lock(this)
			{
				// Abort if this worker is stopped
				if (!IsRunning || IsStopping) return;
				try
				{
					IsStopping = true;
					_Log(LogType.Information, "Stopping an instance", "Instance: "+this);

					DateTime now = DateTime.UtcNow;
					while ((DateTime.UtcNow-now).TotalMilliseconds < Workers.StopTimeout && IsRunning) Thread.CurrentThread.Join(100);

					if (IsRunning)
					{
						// Retrieve all task succeesfully go
						TaskState[] states;
						// Copied under the lock because aborting tasks remove themselves from the
						// set while this loop runs.
						lock(_Tasks){ states = _Tasks.ToArray(); }

						// Abort all thread succeessfully go
						foreach(var state in states)
						{
							// Thread is null for a task whose thread has not yet called
							// NotifyStart; that case throws NullReferenceException, which is not
							// caught here.
							try{ state.Thread.Abort(); }
							catch(ThreadStateException){}
						}
						
						// Give some time to thread to release its handles
						foreach(var state in states)
						{
							// Each join can take up to StopTimeout, so total stop time can reach
							// StopTimeout times one plus the number of tasks.
							try{ state.Thread.Join(Workers.StopTimeout); }
							catch(ThreadStartException){}
						}

						// Log warning entry if teh worker is still running
						lock(_Tasks)
						{
							if (_Tasks.Count > 0)
							{
								List<string> names = new List<string>();
								foreach(var state in _Tasks) names.Add(state.Task.Method.Name);
								_Log(LogType.Warning, "Instance is not fully stopped", "Instance: "+this, "Tasks: "+String.Join(", ", names.ToArray()));
							}
						}
					}
				}
				finally{
					// Reset in finally so a later Start or Stop is not blocked if stopping throws.
					IsStopping = false;
				}
			}
		}
		
		protected virtual void Initialise(){}
		protected virtual void Startup(){}
		protected virtual void Shutdown(){}
	}
}
