using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Telvonex.Core.Logging;

namespace CA.Core.Security;

/// <summary>
///     Wraps P/Invoke calls to the Windows API
/// </summary>
public static class NativeMethods
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once IdentifierTypo
    // ReSharper disable once StringLiteralTypo
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool SetProcessMitigationPolicy(int mitigationPolicy, ref PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY lpBuffer, int dwLength);

    /// <summary>
    ///     Enables the RedirectionTrustPolicy
    /// </summary>
    /// <returns><c>true</c> if the redirection is enabled; otherwise, <c>false</c></returns>
    [SupportedOSPlatform("windows")]
    public static bool EnableRedirectionTrustPolicy()
    {
        // Selects which mitigation policy the call sets; it must name the policy whose structure
        // is passed.
        const int processRedirectionTrustPolicy = 16;

        var data = new PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY { Flags = 3 };
        // The length must be the marshaled size of the structure, 4 bytes for its single uint.
        var setRedirectionTrustResult = SetProcessMitigationPolicy(processRedirectionTrustPolicy, ref data, Marshal.SizeOf<PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY>());

        if (setRedirectionTrustResult is false)
        {
            // Valid only because the import sets SetLastError = true, and only when read
            // immediately after the call.
            var errorCode = Marshal.GetLastWin32Error();
            Log.Warn($"Failed to set RedirectionTrustPolicy. Win32 error: {errorCode}");
        }

        // Failure is only logged; the caller decides whether to continue.
        return setRedirectionTrustResult;
    }

    // ReSharper disable once IdentifierTypo
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once StringLiteralTypo
    // See https://docs.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-process_mitigation_redirection_trust_policy
    // See https://github.com/dotnet/runtime/blob/f89982a1fcd5bae24214b4b51008f35a97f34883/src/libraries/Common/src/Interop/Windows/Kernel32/Interop.SetProcessMitigationPolicy.cs
    internal struct PROCESS_MITIGATION_REDIRECTION_TRUST_POLICY
    {
        /// <summary>
        /// Must mirror the native layout: one 32-bit flags field.
        /// </summary>
        public uint Flags;
    }
}
