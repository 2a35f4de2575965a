using System;

namespace CA.Core.Threading
{
	/// <summary>
	/// Class that implements IAsyncResult for generic AsyncResult (used by APM methods).
	/// </summary>
	public class AsyncResult<TResult> : AsyncResultNoResult
	{
		/// <summary>
		/// This stays default(TResult) until one of the SetAsCompleted overloads stores the real
		/// value.
		/// </summary>
		TResult result = default(TResult);

		/// <summary>
		/// Initializes a new instance of the AsyncResult class.
		/// </summary>
		public AsyncResult(AsyncCallback asyncCallback, Object state)
			: base(asyncCallback, state)
		{
		}

		/// <summary>
		/// Call this version of SetAsCompleted for asynchronous completions.
		/// </summary>
		public void SetAsCompleted(TResult completedResult)
		{
			// This is the asynchronous version of this method, so it will test to see if a callback
			// exists, and if it does, it will invoke that method in the stored synchronization context.
			// This method should be called when processing completes asynchronously.
			this.SetAsCompleted(completedResult, false);
		}

		/// <summary>
		/// Call this version of SetAsCompleted for synchronous completions.
		/// Note that this method does not invoke the callback method even 
		/// if one exists because -- since the operation is completing synchronously,
		/// the caller should simply continue executing without having to execute a callback.
		/// </summary>
		public void SetAsCompletedSynchronously(TResult completedResult)
		{
			// This is the synchronous version of this method. The state of completedSynchronously
			// will be set to true as a result of using this overload.
			// This method should be called when processing completes synchronously.
			this.SetAsCompleted(completedResult, true);
		}

		/// <summary>
		/// The result is stored before the base class is told the operation is done, so it is
		/// already in place when the completion is signalled.
		/// </summary>
		private void SetAsCompleted(TResult completedResult, bool completedSynchronously)
		{
			// Save the asynchronous operation's result.
			result = completedResult;

			// Set the object's protected members and signal the waiting event.
			if (completedSynchronously)
				SetAsCompletedSynchronously();
			else
				SetAsCompleted();
		}
		
		/// <summary>
		/// Fetch the result value of the operation.
		/// </summary>
		public TResult EndInvoke()
		{
			// The base EndInvoke runs before the field is read. If it throws, the caller gets that
			// exception rather than a default result.
			base.EndInvoke();
			return result;
		}
	}
}
