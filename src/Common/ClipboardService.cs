using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Telvonex.Core.Logging;

namespace CA.Core.Common
{
    public class ClipboardService : IClipboardService
    {
        /// <summary>
        /// Returns false rather than throwing on any non-fatal failure, so callers only need the
        /// result.
        /// </summary>
        public bool TrySetText(string value)
        {
            if (null == value)
            {
                return false;
            }

            try
            {
                /*
                 * Clipboard.SetDataObject can still throw exceptions that should definitely be handled. If this happens then
                 * there are two options:
                 *
                 * 1. Ignore all exceptions
                 * 2. Ignore certain exceptions and try again.
                 *
                 * In evaluation of the above options the preferred option is #1. 
                 * 
                 * Anecdotal experience at time of writing indicates that all exceptions that have been received are handleable 
                 * by this class rendering #2 as equally acceptable and allow transient errors to be handled,
                 * however we are limited by the fact that we do not know what other users are experiencing.
                 */
                Clipboard.SetDataObject(value, true);
            }
            catch (ArgumentNullException exception)
            {
                Log.Warn("Failed to copy to clipboard", exception);
                // ignore
                return false;
            }
            catch (ExternalException exception)
            {
                Log.Warn("Failed to copy to clipboard", exception);
                // ignore
                return false;
            }
            catch (ThreadStateException exception)
            {
                Log.Warn("Failed to copy to clipboard", exception);
                // ignore
                return false;
            }
            catch (Exception exception) when (exception.IsNotFatal())
            {
                Log.Warn("Failed to copy to clipboard", exception);
                // ignore
                return false;
            }

            return true;
        }
    }
}
