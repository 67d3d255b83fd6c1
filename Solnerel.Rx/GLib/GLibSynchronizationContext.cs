using System;
using System.Collections.Concurrent;
using GLib;

namespace GLib
{
	/// <summary>
	/// This class makes GTK# "async/await" compatible. GTK# will complain if you don't move back to its sync context
	/// and try to modify the UI. Create one of this in a using() block and you should be fine.
	/// </summary>
	public class GLibSynchronizationContext : System.Threading.SynchronizationContext, IDisposable
	{
		private System.Threading.SynchronizationContext previousSyncContext;
		private BlockingCollection<Action> syncQueue = new BlockingCollection<Action>();

		public GLibSynchronizationContext()
		{
			previousSyncContext = System.Threading.SynchronizationContext.Current;
			System.Threading.SynchronizationContext.SetSynchronizationContext(this);

			Idle.Add(() =>
			{
				Action action;
				// Waits at most 5 ms so the idle callback does not stall the main loop when the
				// queue is empty.
				if (this.syncQueue.TryTake(out action, 5))
				{
					if (action != null)
					{
						action();
					}
				}

				// Only true after CompleteAdding has been called and the queue is empty. Returning
				// false then removes the idle handler.
				bool toBeRemoved = this.syncQueue.IsCompleted;
				if (toBeRemoved)
				{
					this.syncQueue.Dispose();
				}

				return !toBeRemoved;
			});
		}

		public void Dispose()
		{
			System.Threading.SynchronizationContext.SetSynchronizationContext(this.previousSyncContext);
			syncQueue.CompleteAdding();
		}

		public override void Post(System.Threading.SendOrPostCallback d, object state)
		{
			syncQueue.Add(() => d(state));
		}

		/// <summary>
		/// Blocks until the main loop runs the delegate, then throws any exception from it on the
		/// caller's thread. Calling this from the main-loop thread would wait forever.
		/// </summary>
		public override void Send(System.Threading.SendOrPostCallback d, object state)
		{
			Exception error = null;
			using (var mre = new System.Threading.ManualResetEvent(false))
			{
				syncQueue.Add(() =>
				{
					try
					{
						d(state);
					}
					catch (Exception ex)
					{
						error = ex;
					}
					finally
					{
						mre.Set();
					}
				});

				mre.WaitOne();
			}

			if (error != null)
			{
				throw error;
			}
		}
	}
}
