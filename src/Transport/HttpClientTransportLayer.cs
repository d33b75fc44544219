using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;

using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport;

/// <summary>
/// Sends each request to the server url followed by the request's url, with at most
/// maxConnections sends at once.
/// </summary>
public class HttpClientTransportLayer : IHttpTransportLayer
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly string _serverUrl;
    private readonly SemaphoreSlim _connections;

    /// <summary>
    /// With ignoreTLS, any server certificate is accepted, through the process-wide validation
    /// callback that Mono and .NET Framework consult.
    /// </summary>
    public HttpClientTransportLayer(IHttpClientFactory httpClientFactory, string serverUrl, int maxConnections, bool ignoreTLS)
    {
        _httpClientFactory = httpClientFactory;
        _serverUrl = serverUrl;
        _connections = new SemaphoreSlim(maxConnections);
        if (ignoreTLS)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }
    }

    public async Task<ResponseData> Send(
        IBaseHttpOperation operation,
        RequestData request,
        CancellationToken cancellationToken = default)
    {
        await _connections.WaitAsync(cancellationToken);
        try
        {
            using var message = new HttpRequestMessage(operation.HttpMethod, _serverUrl + request.Url);
            if (request.DataBytes != null)
            {
                message.Content = new ByteArrayContent(request.DataBytes);
            }

            using var response = await _httpClientFactory.Get().SendAsync(message, cancellationToken);
            return new ResponseData
            {
                StatusCode = response.StatusCode,
                DataBytes = await response.Content.ReadAsByteArrayAsync()
            };
        }
        finally
        {
            _connections.Release();
        }
    }
}
