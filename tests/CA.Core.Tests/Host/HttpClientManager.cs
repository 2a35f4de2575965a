namespace CA.Core.Tests.Host
{
    using System.Net.Http;

    using HttpClientManagement;

    /// <summary>
    /// The host program's shared HttpClient, which it hands to CA.Core (FirmwareService).
    /// </summary>
    public class HttpClientManager : IHttpClientManager
    {
        public HttpClient HttpClient { get; } = new HttpClient();
    }
}
