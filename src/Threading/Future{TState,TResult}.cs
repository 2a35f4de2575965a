using System;

namespace CA.Core.Threading
{
	/// <summary>
	/// Represents a future which is working asynchronously and produces result.
	/// </summary>
	public class Future<TState, TResult> : FutureBase<TResult>
	{
		private TState state;
		private readonly Func<TState, TResult> caller;

		/// <summary>
		/// Initializes a new instance of the <see cref="Future"/> class and starts work in thread pool.
		/// </summary>
		public Future(Func<TState, TResult> caller, TState state)
		{
			// A null caller fails here, in the constructor, instead of later on a pool thread.
			if (caller == null)
				throw new ArgumentNullException("caller");
			this.caller = caller;
			this.state = state;

			// Start() is the last step because DoWork reads caller and state. Both fields must be
			// assigned before work can begin.
			Start();
		}

		/// <summary>
		/// Called inside of <see cref="ThreadPool"/> thread's pump
		/// </summary>
		protected override TResult DoWork()
		{
			return caller(state);
		}
	}
}
