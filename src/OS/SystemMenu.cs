/*
 * Removes the Close command from the console window's system menu. Returns false when there is no
 * console window or no menu, and otherwise DeleteMenu's result.
 */
using System;

namespace CA.Core.OS
{
    public static class SystemMenu
    {
        public static bool HideCloseButtonFromConsole()
        {
            IntPtr consoleHandle = NativeMethods.GetConsoleWindow();

            if (consoleHandle == IntPtr.Zero)
            {
                return false;
            }

            IntPtr systemMenu = NativeMethods.GetSystemMenu(consoleHandle, false);

            if (systemMenu == IntPtr.Zero)
            {
                return false;
            }

            // MF_BYCOMMAND makes DeleteMenu treat SC_CLOSE as a command id rather than as a
            // position.
            return NativeMethods.DeleteMenu(systemMenu, (uint) NativeMethods.SystemMenu.SC_CLOSE, NativeMethods.MF_BYCOMMAND);
        }
    }
}
