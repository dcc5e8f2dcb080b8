using System;
using System.Threading;
using System.Threading.Tasks;

namespace BelroFen.Helpers
{
	/// <summary>
	/// Represents a mechanism for executing a delegate once after a delay, cancellable by disposing it.
	/// </summary>
	sealed class Timer : CancellationTokenSource, IDisposable
	{
		/// <summary>
		/// Initializes an instance of the <see cref="Timer"/> class.
		/// </summary>
		/// <param name="callback">The callback to execute.</param>
		/// <param name="state">A state object to pass to the callback.</param>
		/// <param name="dueTime">The amount of time in milliseconds to delay before the execution of the callback.</param>
		/// <param name="period">Not used.</param>
		internal Timer(TimerCallback callback, object state, int dueTime, int period)
		{
			// The period argument is ignored, so the callback runs at most once.
			Task.Delay(dueTime, Token).ContinueWith((t, s) =>
			{
				var tuple = (Tuple<TimerCallback, object>)s;
				tuple.Item1(tuple.Item2);
			}, Tuple.Create(callback, state),
			CancellationToken.None,
			TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
			TaskScheduler.Default);
		}

		/// <summary>
		/// Cancels the timer and releases all resources associated with this timer.
		/// </summary>
		public void Dispose() { Cancel(); }
	}
}
