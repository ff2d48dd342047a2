using System;
using System.Threading;
using System.Timers;
using NLog;
using CommonServiceLocator;

namespace VirtualPuck.Utils
{
	public class ScheduledAction : IScheduledAction, ICancellable
	{
		private readonly Action action;
		private System.Timers.Timer timer;
		private IThreadWorker threadWorker;
		private bool canExecute;

		public ScheduledAction(int millis, IThreadWorker threadWorker, Action action)
		{
			this.threadWorker = threadWorker;
			this.action = action;

			canExecute = false;
			
			// A one-shot timer: AutoReset is false, so it fires at most once.
			timer = new System.Timers.Timer(millis)
			{ 
				AutoReset = false
			};
			timer.Elapsed += (object sender, ElapsedEventArgs args) =>
			{
				try {
					// The flag is checked when the timer fires, so a Cancel that lands before this
					// skips the action.
					if (CanExecute)
					{
						threadWorker.Do(action);
					}
					// Disposes the timer after it has fired, so the action cannot run again.
					Cleanup();
				}
				catch (Exception weak) {
					var logger = LogManager.GetCurrentClassLogger();
					logger.DebugException("timer exception, weak", weak);
				}
			};

		}

		public void Start()
		{
			CanExecute = true;
			timer.Enabled = true;
		}

		public void Cancel()
		{
			Cleanup();
		}

		private void Cleanup()
		{
			// either start or cancel may be called externally, and while in production the timer
			// thread is likely executing the action, the threadWorker is simulating the effect of the
			// CanExecute flag in unit tests
			
			CanExecute = false;
			
			// regardless, the timer only needs to fire once. The timer thread and Cancel may both
			// get here, so they take turns.
			lock (this)
			{
				if (timer != null)
				{
					timer.Enabled = false;
					timer.Dispose();
					timer = null;
				}
			}
		}
		
		/// <summary>
		/// Locks on the instance because Start, Cancel and the timer thread may touch the flag at
		/// the same time.
		/// </summary>
		bool CanExecute
		{
			get
			{
				lock (this)
				{
					return canExecute;
				}
			}
			set
			{
				lock (this)
				{
					canExecute = value;
				}
			}
		}
	}

	public class ScheduledActionFactory
	{
		public virtual IScheduledAction CreateAction(int milliseconds, IThreadWorker threadWorker, Action action)
		{
				return new ScheduledAction(milliseconds, threadWorker, action);
		}
	}

	public class Scheduler : IScheduler
	{
		private ScheduledActionFactory actionFactory;

		public Scheduler(ScheduledActionFactory actionFactory)
		{
			this.actionFactory = actionFactory;
		}

		public virtual ICancellable RunAfterMillis(int millis, IThreadWorker threadWorker, Action action)
		{
			IScheduledAction scheduledAction = actionFactory.CreateAction(millis, threadWorker, action);
			// The action is already started when it is returned; the caller may only cancel it.
			scheduledAction.Start();
			return scheduledAction;
		}
	}
}
