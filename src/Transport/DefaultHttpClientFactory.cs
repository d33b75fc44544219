using System.Net.Http;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport;

/// <summary>
/// Hands out the one HttpClient it created, so every send shares its connections.
/// </summary>
public class DefaultHttpClientFactory : IHttpClientFactory
{
    private readonly HttpClient _client = new HttpClient();

    public HttpClient Get() => _client;
}
