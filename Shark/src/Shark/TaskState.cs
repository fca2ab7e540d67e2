using System;
using System.Threading;
using Shark.Runtime;

namespace Shark
{
	/// <summary>
	/// A state manages a task by a <see cref="Shark.Worker"/>
	/// </summary>
	public class TaskState : AsyncOperationState
	{
		/// <summary>
		/// Task is running in derivered thread
		/// </summary>
		internal Thread Thread { get; private set; } = null;

		/// <summary>
		/// The delegate run by the worker; its Method.Name is what the worker logs.
		/// </summary>
		internal Task Task{ get; private set; } = null;

		/// <summary>
		/// User-defined option-carried state
		/// </summary>
		public object State { get; set; }

		/// <summary>
		/// Retrieve whether this instance is repeated over and over, or just invoked once. The default value is "false"
		/// </summary>
		public bool IsRepeatable { get; set; }

		/// <summary>
		/// True only between NotifyStart and completion; a repeating task stays running across its
		/// sleeps.
		/// </summary>
		public bool IsRunning{ get{ return !IsWaiting && !IsCompleted; } }

		internal TaskState(Task task, object state, bool isRepeating)
		{
			this.Task = task;
			this.State = state;
			this.IsRepeatable = isRepeating;
		}

		/// <summary>
		/// The thread is recorded before the start notification so Stop can abort it once the task
		/// is visible as running.
		/// </summary>
		internal void NotifyStart(Thread thread)
		{
			this.Thread = thread;
			NotifyStart();
		}

		internal void NotifySuccess(){ NotifySuccess(null); }
		internal new void NotifyFailure(Exception e){ base.NotifyFailure(e); }
	}
}
