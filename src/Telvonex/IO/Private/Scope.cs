/*
 * Wraps an action that runs when the scope is disposed. The action runs at most once, because it
 * is cleared after the first call. Empty holds no action, so disposing it does nothing.
 */
namespace Telvonex.IO.Private
{
   using System;

   internal sealed class Scope : IDisposable
   {
      public static readonly Scope Empty = new Scope(null);

      private Action disposedAction;

      private Scope(Action disposedAction)
      {
         this.disposedAction = disposedAction;
      }

      public static Scope Create(Action disposedAction)
      {
         return new Scope(disposedAction);
      }

      public void Dispose()
      {
         if (this.disposedAction == null)
            return;

         this.disposedAction();
         // Clearing the action makes repeated Dispose calls return early.
         this.disposedAction = null;
      }
   }
}
