using System;

namespace CA.Core.ApplicationSettings
{
    /// <summary>
    /// Defines well-known client proxy settings
    /// </summary>
    public interface IClientProxySettings
    {
        /// <summary>
        /// Gets proxy type.
        /// </summary>
        /// <returns></returns>
        Nullable<int> GetProxyType();

        /// <summary>
        /// Sets proxy type.
        /// </summary>
        /// <param name="proxyType"></param>
        void SetProxyType(int proxyType);

        /// <summary>
        /// Gets proxy address.
        /// </summary>
        /// <returns></returns>
        string GetProxyAddress();

        /// <summary>
        /// Sets proxy address.
        /// </summary>
        /// <param name="proxyAddress"></param>
        void SetProxyAddress(string proxyAddress);

        /// <summary>
        /// Gets proxy port.
        /// </summary>
        /// <returns></returns>
        Nullable<int> GetProxyPort();

        /// <summary>
        /// Sets proxy port.
        /// </summary>
        /// <param name="proxyPort"></param>
        void SetProxyPort(int proxyPort);

        /// <summary>
        /// Gets proxy bypass locals.
        /// </summary>
        /// <returns></returns>
        Nullable<bool> GetProxyBypassLocals();

        /// <summary>
        /// Sets proxy bypass locals.
        /// </summary>
        /// <param name="value"></param>
        void SetProxyBypassLocals(bool value);

        /// <summary>
        /// Gets proxy exceptions.
        /// </summary>
        /// <returns></returns>
        string GetProxyExceptions();

        /// <summary>
        /// Sets proxy exceptions.
        /// </summary>
        /// <param name="proxyExceptions"></param>
        void SetProxyExceptions(string proxyExceptions);

    }

    /// <summary>
    /// Defines proxy types from: https://social.msdn.microsoft.com/Forums/en-US/e6ee39b6-1388-437a-8867-4911da97acfd/how-to-set-specify-proxy-type-as-http-using-systemnetwebproxy-object?forum=netfxnetcom
    /// 
    ///     None       - not specified. The system will auto-detect proxy settings.
    ///     Manual     - proxy is set up by custom code or read from user settings.
    ///     IE         - proxy is read from Internet Explorer settings.
    /// </summary>
    public enum ProxyType
    {
        // not specified. The system will auto-detect proxy settings.
        None = 0,

        // proxy is set up by custom code or read from user settings
        Manual = 1,

        // proxy is read from Internet Explorer settings
        IE = 2,
    }
}
