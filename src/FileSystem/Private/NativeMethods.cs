/*
 * Maps and unmaps a disk share through the Windows networking API in Mpr.dll. ConnectToRemote
 * fills a NETRESOURCE with the disk type and the UNC path and calls WNetUseConnection with the
 * given credentials. On a credential conflict it calls DisconnectRemote on the same path, tries
 * once more and returns the Win32 result code. DisconnectRemote cancels the connection forcibly
 * and turns a nonzero code into a message through NativeError, or returns null on success.
 */
using System;
using System.Runtime.InteropServices;

namespace CA.Core.FileSystem.Private
{
    static class NativeMethods
    {
        private const int RESOURCETYPE_DISK = 0x00000001;
        private const int CONNECT_UPDATE_PROFILE = 1;

        [DllImport("Mpr.dll", EntryPoint = "WNetUseConnection", CharSet = CharSet.Unicode)]
        private static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult
        );

        [DllImport("Mpr.dll", EntryPoint = "WNetCancelConnection2", CharSet = CharSet.Unicode)]
        private static extern int WNetCancelConnection2(string lpName, int dwFlags, [MarshalAs(UnmanagedType.Bool)] bool fForce
        );

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpLocalName = string.Empty;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRemoteName = string.Empty;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpComment = string.Empty;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpProvider = string.Empty;
        }

        public static int ConnectToRemote(string remoteUnc, string username, string password)
        {
            NETRESOURCE resource = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpRemoteName = remoteUnc
            };

            // Windows refuses a second session to the same server under different credentials, so
            // the existing connection is dropped before one retry with the new ones.
            const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

            // Flags are default (0), so the connection is not remembered in the user profile, and
            // no access-name buffer is requested, hence the three nulls.
            var result = WNetUseConnection(
                IntPtr.Zero, 
                resource,
                password, 
                username, 
                default,
                null, 
                null,
                null
            );

            if (result == ERROR_SESSION_CREDENTIAL_CONFLICT)
            {
                // The disconnect result is not checked; whatever code the second attempt gives is
                // what the method returns.
                DisconnectRemote(remoteUnc);
                result = WNetUseConnection(
                    IntPtr.Zero, 
                    resource, 
                    password,
                    username,
                    default,
                    null,
                    null,
                    null
                );
            }

            return result;
        }

        /// <summary>
        /// Removes a network plug device
        /// </summary>
        /// <param name="remoteUNC">Remote network plug device</param>
        public static string DisconnectRemote(string remoteUNC)
        {
            // CONNECT_UPDATE_PROFILE also removes a remembered connection from the user profile,
            // and fForce true cancels it even when files on the share are open.
            var result = WNetCancelConnection2(remoteUNC, CONNECT_UPDATE_PROFILE, true);

            if (result != 0) 
            { 
                return NativeError.GetMessageForCode(result); 
            }

            return null;
        }
    }
}
