using System;
using Telvonex.Core.DependencyInjection;

namespace CA.Core.IO.Private
{
  [ExcludeRegistration]
  internal sealed class Scope : IDisposable
  {
    /// <summary>
    /// Shared no-op scope; its Dispose does nothing because the action is null.
    /// </summary>
    public static readonly Scope Empty = new Scope(null);

    private Action disposedAction;

    private Scope(Action disposedAction)
    {
      this.disposedAction = disposedAction;
    }

    #region IDisposable Members

    public static Scope Create(Action disposedAction)
    {
      return new Scope(disposedAction);
    }

    public void Dispose()
    {
      if (ReferenceEquals(disposedAction, null))
      {
        return;
      }

      disposedAction();
      // Clearing the action makes Dispose idempotent, so double disposal does not run it twice.
      disposedAction = null;
    }

    #endregion
  }
}
