/*
 * Transport contract: a factory that hands out HttpClient instances, and a layer that
 * asynchronously sends an operation's request data and returns response data, cancellable through
 * an optional token.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Operations;

using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Transport;

public interface IHttpClientFactory
{
    HttpClient Get();
}

public interface IHttpTransportLayer
{
    Task<ResponseData> Send(
        IBaseHttpOperation operation,
        RequestData request,
        CancellationToken cancellationToken = default);
}
