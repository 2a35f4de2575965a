using System;
using System.Threading;

namespace CA.Core.Threading
{
	/// <summary>
	/// Provides simple synchronization with generic result value.
	/// <para>I.e. you can wait on <see cref="Waitable{T}"/> until another thread finished some
	///  action then grab the produced result value from <see cref="Waitable{T}"/>.</para>
	/// <para>A typical usage of <see cref="Waitable{T}"/>: one thread waits for another thread
	/// to produce a few results 'in its own time'. I.e. the second thread produces some number of things,
	/// and when it's finished the first one does some work with the results.
	/// Typical sample is a downloading thread that will calc MD5 from the downloaded file,
	/// and the results of this MD5 computation is needed by another thread inside app.
	/// <code>
	/// Waitable&lt;MD5Hash&gt; md5Waitable = new Waitable&lt;MD5Hash&gt;();
	/// // Somewhere in thread, the code wants results of other thread to continue working.
	/// // It calls Wait() and blocks until thread producing MD5 will pulse us.
	/// md5Waitable.Wait();
	/// // pulse was issued by another thread, results are produced and we have SOME md5 result.
	/// MD5Hash resuts = md5Waitable.Result;
	/// // Somewhere in othe thread. It's produced MD5 hash results and notify other thread
	/// // about availability of results.
	/// md5Waitable.SetResult(resultsOfYourActionsInOtherThread);
	/// </code>
	/// 
	/// </para>
	/// <para>Some code must have done last mentioned stuff, or else a deadlock will occur</para>
	/// </summary>
	public class Waitable<T> : Waitable
	{
		/// <summary>
		/// Holds the value only once ResultIsSet is true; until then it is default(T).
		/// </summary>
		private T result;

		/// <summary>
		/// Waits until <see cref="NotifyAll"/> or 
		/// <see cref="Pulse"/> is called on the instance.
		/// Note that the sync context condition is <b>NOT</b>
		/// rechecked, but rather is simply blocked until pulsed!
		/// </summary>
		public T Result
		{
			get
			{
				// The base Wait() runs before the field is read, so a reader never returns before
				// SetResult. If SetResult is never called, this getter blocks forever.
				Wait(Timeout.Infinite);

				return result;
			}
		}

		/// <summary>
		/// Sets result and notifies real threads, paused on <see cref="Wait()"/>,
		/// that result is available.
		/// </summary>
		public void SetResult(T value)
		{
			lock (SyncRoot)
			{
				// A second SetResult throws instead of overwriting, so every reader sees the first
				// value.
				if (ResultIsSet)
					throw new InvalidOperationException("Result is alredy set");

				result = value;
				// The value and the flag are both written under SyncRoot before PulseAll, so a
				// woken waiter sees them together.
				ResultIsSet = true;

				// Notify threads, that some action is finished - results can be taken from Waitable.Result
				Monitor.PulseAll(SyncRoot);
			}
		}
	}
}
