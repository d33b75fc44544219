using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Interfaces;

using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner;

/// <summary>
/// Sends requests through the runner when the network is reachable, authenticating and sending
/// again where it can.
/// </summary>
public class NetworkingModule
{
    private readonly IRequestRunnerLayer _runner;
    private readonly IReachability _reachability;
    private readonly AuthenticationHandler _authenticationHandler;
    private readonly int _retryCount;

    public NetworkingModule(IRequestRunnerLayer runner, IReachability reachability, IDiagnostics diagnostics, AuthenticationHandler authenticationHandler, int retryCount)
    {
        _runner = runner;
        _reachability = reachability;
        _authenticationHandler = authenticationHandler;
        _retryCount = retryCount;
        _runner.AddDiagnostic(diagnostics);
    }

    /// <summary>
    /// A lost connection, or a rejected authentication when a callback is set (after awaiting it),
    /// is sent again up to retryCount times; a connection still lost then gives
    /// OutOfReconnectionAttempts.
    /// </summary>
    public async Task<RequestRunResult<TSession>> Send<TSession>(RequestInfo<TSession> requestInfo) where TSession : ISessionPersistence
    {
        if (!_reachability.CheckWiFi() && !_reachability.CheckMobile())
        {
            return new RequestRunResult<TSession> { Result = SendResult.ConnectionLost };
        }

        for (var attempt = 0; ; attempt++)
        {
            var result = await _runner.RunRequest(requestInfo);
            var authenticate = result.Result == SendResult.NotAuthenticated && _authenticationHandler != null;
            if (result.Result != SendResult.ConnectionLost && !authenticate)
            {
                return result;
            }

            if (attempt == _retryCount)
            {
                if (result.Result == SendResult.ConnectionLost)
                {
                    result.Result = SendResult.OutOfReconnectionAttempts;
                }
                return result;
            }

            if (authenticate)
            {
                await _authenticationHandler();
            }
        }
    }
}
