// Stand-in for the outside HttpClientManagement.IHttpClientManager: hands out the one HttpClient that the
// host program shares for its web requests (the host registers its implementation).
using System.Net.Http;

namespace HttpClientManagement
{
    public interface IHttpClientManager
    {
        HttpClient HttpClient { get; }
    }
}
