/*
 * Contract for exposing the online manual's address and trying to open it.
 */
using System;
using System.Threading.Tasks;

namespace CA.Core.Help
{
   public interface IOnlineHelpService
   {
      Uri OnlineManualUri { get; }

      Task<bool> TryOpenOnlineManualAsync();
   }
}
