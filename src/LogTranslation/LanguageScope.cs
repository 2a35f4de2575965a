/*
 * Sets the current thread's culture and UI culture to a given culture for the life of the object,
 * and puts both back on Dispose. Dispose writes to whichever thread calls it, so it must run on
 * the thread that created the scope.
 */
using System;
using System.Globalization;
using System.Threading;
using Telvonex.Core.Logging;
using Resources = CA.Core.Properties.Resources;

namespace CA.Core.LogTranslation
{
    /// <summary>
    /// A class that can be used in a using statement which will set the current culture and ui culture within the scope.
    /// </summary>
    public sealed class LanguageScope : IDisposable
    {
        private readonly CultureInfo oldUI, oldCurrent, scope;

        public LanguageScope(CultureInfo culture)
        {
            scope = culture;
            if (scope == null)
            {
                // With a null culture oldUI stays null, which Dispose treats as nothing to
                // restore.
                return;
            }

            oldUI = Thread.CurrentThread.CurrentUICulture;
            oldCurrent = Thread.CurrentThread.CurrentCulture;

            // UI culture drives resource lookup; culture drives number and date formatting, so
            // both follow the scope.
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;

            Log.Trace("Setting culture to {0} from ui culture: {1} and current culture: {2}", culture, oldUI, oldCurrent);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            if (oldUI == null)
            {
                return;
            }

            Thread.CurrentThread.CurrentUICulture = oldUI;
            Thread.CurrentThread.CurrentCulture = oldCurrent;

            Log.Trace("Resetting ui culture: {0} and current culture: {1} from {2}", oldUI, oldCurrent, scope);
        }
    }
}
