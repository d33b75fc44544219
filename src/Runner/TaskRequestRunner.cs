/*
 * Runs one HTTP exchange per call. It takes a fresh id, reports OnRequest to each added
 * diagnostic, then sends through the transport under a token that fires on the timeout or on the
 * global token. A 2xx response reports OnResponse, and every other outcome goes through Fail,
 * which reports OnError and returns the result with the error attached. Every callback for one
 * request carries the same id, so diagnostics can pair them.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Sellerix.Protocol.Http.Interfaces;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Runner;

/// <summary>
/// Sends each request once through the transport and turns the answer into a result, telling
/// the added diagnostics about every request, response and error.
/// </summary>
public class TaskRequestRunner : IRequestRunnerLayer
{
    /// <summary>
    /// Shared by every instance, so request ids are unique across all runners.
    /// </summary>
    private static long _lastId;

    private readonly IHttpTransportLayer _transport;
    private readonly TimeSpan _timeout;
    private readonly CancellationToken _globalCancelationToken;
    /// <summary>
    /// Called in the order added. A diagnostic added twice gets each call twice, and Remove takes
    /// out only the first match.
    /// </summary>
    private readonly List<IDiagnostics> _diagnostics = new ();

    public TaskRequestRunner(IHttpTransportLayer transport, TimeSpan timeout, CancellationToken? globalCancelationToken)
    {
        _transport = transport;
        _timeout = timeout;
        _globalCancelationToken = globalCancelationToken ?? CancellationToken.None;
    }

    /// <summary>
    /// A 2xx status is a success, 401 is NotAuthenticated, any other status a ServerError; a failed
    /// connection is ConnectionLost, the global token gives Canceled and the timeout Timeout.
    /// </summary>
    public async Task<RequestRunResult<TSession>> RunRequest<TSession>(RequestInfo<TSession> requestInfo) where TSession : ISessionPersistence
    {
        // Interlocked gives distinct ids even when runners send at once; the first request in the
        // process gets id 1.
        var id = Interlocked.Increment(ref _lastId);
        foreach (var diagnostic in _diagnostics)
        {
            diagnostic.OnRequest(requestInfo, requestInfo.RequestData, id);
        }

        // A fresh timeout for each call. Both sources are disposed when the method returns.
        using var timeout = new CancellationTokenSource(_timeout);
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, _globalCancelationToken);
        ResponseData response;
        try
        {
            response = await _transport.Send(requestInfo.Operation, requestInfo.RequestData, cancellation.Token);
        }
        catch (HttpRequestException)
        {
            return Fail(SendResult.ConnectionLost, new HttpError<TSession>(requestInfo, null), id);
        }
        catch (OperationCanceledException) when (_globalCancelationToken.IsCancellationRequested)
        {
            // This catch comes first because the linked token also throws when the global token
            // fires. A cancellation while the global token is still clear is treated as the
            // timeout.
            return Fail(SendResult.Canceled, new CanceledError<TSession>(requestInfo, null), id);
        }
        catch (OperationCanceledException)
        {
            return Fail(SendResult.Timeout, new TimeoutError<TSession>(requestInfo, null), id);
        }

        var status = (int)response.StatusCode;
        if (status >= 200 && status < 300)
        {
            foreach (var diagnostic in _diagnostics)
            {
                diagnostic.OnResponse(requestInfo, response, id);
            }
            return new RequestRunResult<TSession> { Result = SendResult.Success, ResponseData = response };
        }

        // For example, 401 gives NotAuthenticated, and 404 or 500 gives ServerError. In both cases
        // the response stays on the error and on the result.
        var result = response.StatusCode == HttpStatusCode.Unauthorized ? SendResult.NotAuthenticated : SendResult.ServerError;
        return Fail(result, new HttpError<TSession>(requestInfo, response), id);
    }

    private RequestRunResult<TSession> Fail<TSession>(SendResult result, ErrorBase<TSession> error, long id) where TSession : ISessionPersistence
    {
        foreach (var diagnostic in _diagnostics)
        {
            diagnostic.OnError(error.RequestInfo, error, id);
        }
        return new RequestRunResult<TSession> { Result = result, ResponseData = error.ResponseData, Error = error };
    }

    public void AddDiagnostic(IDiagnostics diagnostics) => _diagnostics.Add(diagnostics);

    public void RemoveDiagnostic(IDiagnostics diagnostics) => _diagnostics.Remove(diagnostics);
}
