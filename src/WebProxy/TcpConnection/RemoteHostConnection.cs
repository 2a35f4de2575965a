/*
 * Adds no behaviour to TcpConnection and only passes its dependencies to the base constructor, so
 * a TcpConnection can be supplied wherever IRemoteHostConnection is required.
 */
using CA.Core.WebProxy;
using CA.Core.Telemetering.ExceptionStatistics;

namespace CA.Core.WebProxy.TcpConnection
{
    class RemoteHostConnection : TcpConnection, IRemoteHostConnection
    {
        public RemoteHostConnection(IExceptionStatisticsService exceptionStatisticsService, WebProxyConnectionId proxyConnectionId) :
            base(exceptionStatisticsService, proxyConnectionId)
        {
        }
    }
}
