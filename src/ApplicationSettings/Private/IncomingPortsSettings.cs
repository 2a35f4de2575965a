/*
 * Derives the server's listening ports from one base HTTP port plus fixed offsets. The base comes
 * from a command-line argument when one is set, otherwise from the stored admin setting, otherwise
 * from a default. The reverse proxy port has its own stored value and default instead. Both
 * settings sources are fetched from SettingsService when the type is first used, so
 * SettingsService must be initialised and both interfaces registered before then.
 */
namespace CA.Core.ApplicationSettings.Private;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telvonex.Core.Contracts;
using Telvonex.Core.DependencyInjection;

[SingleInstance]
[SuppressMessage("ReSharper", "ConvertToConstant.Global", Justification = "It will be solved as soon as SettingsService releases.")]
class IncomingPortsSettings : IIncomingPortsSettings, ICommandLinePortSettings
{
    static readonly IServerAdminSettings ServerSettings = SettingsService.Get<IServerAdminSettings>();
    static readonly IServerDefaultValues ServerDefaultValues = SettingsService.Get<IServerDefaultValues>();
    int? mainHttpPortParameterArgument;
    readonly object syncLock = new object();

    public IncomingPortsSettings()
    {
        // The offset is read once here, so a later change to the default values does not affect
        // this instance.
        ReverseProxyPortInternalOffset = ServerDefaultValues.ReverseProxyPortInternalOffset;
    }

    public string MainHttpPortParameterOption
    {
        get { return "port"; }
    }

    public int? MainHttpPortParameterArgument
    {
        get
        {
            lock (syncLock)
            {
                return mainHttpPortParameterArgument;
            }
        }
        set
        {
            lock (syncLock)
            {
                mainHttpPortParameterArgument = value;
            }
        }
    }

    public int MainTcpPortOffset
    {
        get { return 2; }
    }

    public int AcsApiWebServerPortOffset
    {
        get { return 4; }
    }

    /// <summary>
    /// Offset 6, two above the API web server's offset of 4.
    /// </summary>
    public int LocalProxyHttpPortOffset
    {
        get { return AcsApiWebServerPortOffset + 2; }
    }

    public int WebProxyEndPointPortOffset
    {
        get { return 7; }
    }

    public int ComponentInternalPortsOffsetEnd
    {
        get { return 55; }
    }

    /// <summary>
    /// With a base of 8000, offsets 14 through 55 give ports 8014 to 8055, above the fixed offsets
    /// 2, 4, 6, 7 and 10, so they do not collide.
    /// </summary>
    public int ComponentInternalPortsOffsetStart
    {
        get { return 14; }
    }

    public int PostgreSqlPortOffset
    {
        get { return 10; }
    }

    public int MainHttpPort
    {
        get
        {
            // One must call MainHttpPortParameterArgument separately to make sure ReSharper understands accessing with lock
            lock (syncLock)
            {
                // The lock is re-entrant, so reading the locked property inside it is allowed;
                // holding the lock across both reads keeps them consistent.
                int? value = MainHttpPortParameterArgument;
                if (value.HasValue)
                {
                    value = MainHttpPortParameterArgument;
                    return value.Value;
                }
            }

            int? storedMainHttpPort = ServerSettings.GetPortNumberBase();
            return storedMainHttpPort ?? ServerDefaultValues.DefaultRemotingBasePort;
        }
    }

    public int MainTcpPort
    {
        // For example, a base of 8000 gives TCP 8002, API server 8004, local proxy 8006 and web
        // proxy 8007.
        get { return MainHttpPort + MainTcpPortOffset; }
    }

    public int AcsApiWebServerPort
    {
        get { return MainHttpPort + AcsApiWebServerPortOffset; }
    }

    public int LocalProxyHttpPort
    {
        get { return MainHttpPort + LocalProxyHttpPortOffset; }
    }

    public int WebProxyEndPointPort
    {
        get { return MainHttpPort + WebProxyEndPointPortOffset; }
    }

    public int ReverseProxyPort
    {
        get
        {
            int? result = ServerSettings.GetReverseProxyPort();
            return result ?? ServerDefaultValues.DefaultReverseProxyPort;
        }
    }

    public int ReverseProxyPortInternal
    {
        get { return MainHttpPort + ReverseProxyPortInternalOffset; }
    }

    public int ReverseProxyPortInternalOffset { get; }

    /// <summary>
    /// Lists the five ports derived from the base at fixed offsets; the reverse proxy and
    /// PostgreSQL ports are not included.
    /// </summary>
    public IReadOnlyList<int> GetPorts()
    {
        return new List<int>
        {
            MainHttpPort,
            MainTcpPort,
            AcsApiWebServerPort,
            LocalProxyHttpPort,
            WebProxyEndPointPort
        };
    }
}
