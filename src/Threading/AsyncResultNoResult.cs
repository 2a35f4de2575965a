using System;
using System.Threading;

namespace CA.Core.Threading
{
	/// <summary>
	/// Class that implements IAsyncResult for APM methods without a result: completion is signalled once,
	/// and an asynchronous completion invokes the callback in the synchronization context captured at
	/// construction (or on the completing thread when there was none).
	/// </summary>
	public class AsyncResultNoResult : IAsyncResult
	{
		private const int StatePending = 0;
		private const int StateCompletedSynchronously = 1;
		private const int StateCompletedAsynchronously = 2;

		private readonly AsyncCallback asyncCallback;
		private readonly object asyncState;
		private readonly SynchronizationContext callbackContext;
		private int completedState = StatePending;
		private ManualResetEvent asyncWaitHandle;

		public AsyncResultNoResult(AsyncCallback asyncCallback, object state)
		{
			this.asyncCallback = asyncCallback;
			this.asyncState = state;
			this.callbackContext = SynchronizationContext.Current;
		}

		public object AsyncState => asyncState;

		public bool CompletedSynchronously => Volatile.Read(ref completedState) == StateCompletedSynchronously;

		public bool IsCompleted => Volatile.Read(ref completedState) != StatePending;

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				if (asyncWaitHandle == null)
				{
					bool done = IsCompleted;
					var waitHandle = new ManualResetEvent(done);
					if (Interlocked.CompareExchange(ref asyncWaitHandle, waitHandle, null) != null)
					{
						waitHandle.Close();
					}
					else if (!done && IsCompleted)
					{
						asyncWaitHandle.Set();
					}
				}

				return asyncWaitHandle;
			}
		}

		/// <summary>
		/// Marks the operation as completed asynchronously and invokes the callback.
		/// </summary>
		protected void SetAsCompleted()
		{
			SetAsCompleted(StateCompletedAsynchronously);
			if (asyncCallback == null)
			{
				return;
			}

			if (callbackContext != null)
			{
				callbackContext.Post(_ => asyncCallback(this), null);
			}
			else
			{
				asyncCallback(this);
			}
		}

		/// <summary>
		/// Marks the operation as completed synchronously; the callback is not invoked.
		/// </summary>
		protected void SetAsCompletedSynchronously()
		{
			SetAsCompleted(StateCompletedSynchronously);
		}

		/// <summary>
		/// Waits until the operation has completed.
		/// </summary>
		public void EndInvoke()
		{
			if (!IsCompleted)
			{
				AsyncWaitHandle.WaitOne();
			}

			Interlocked.Exchange(ref asyncWaitHandle, null)?.Close();
		}

		private void SetAsCompleted(int state)
		{
			if (Interlocked.CompareExchange(ref completedState, state, StatePending) != StatePending)
			{
				throw new InvalidOperationException("The result can be set only once.");
			}

			asyncWaitHandle?.Set();
		}
	}
}
