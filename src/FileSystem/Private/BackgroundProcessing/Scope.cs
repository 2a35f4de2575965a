/*
 * Turns an optional callback into an IDisposable that runs the callback on the first Dispose call
 * only.
 */
using System;

namespace CA.Core.FileSystem.Private.BackgroundProcessing
{
    sealed class Scope : IDisposable
    {
        private Action disposedAction;

        private Scope(Action disposedAction) 
        {
            this.disposedAction = disposedAction;
        }

        public static readonly Scope Empty = new Scope(null);

        public static Scope Create(Action disposedAction) => new Scope(disposedAction);

        public void Dispose() 
        {
            if (disposedAction != null) 
            {
                disposedAction();
                // Clearing the field makes repeated Dispose calls do nothing, which also lets the
                // shared Empty instance be disposed any number of times.
                disposedAction = null;
            }
        }
    }
}
