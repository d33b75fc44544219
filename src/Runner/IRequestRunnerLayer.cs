/*
 * The runner contract runs a request for a session type and returns a RequestRunResult, and lets
 * diagnostics observers be added or removed; a parameterless asynchronous authentication handler
 * delegate is also declared.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Interfaces;

using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Runner;

public delegate Task AuthenticationHandler();

public interface IRequestRunnerLayer
{
    Task<RequestRunResult<TSession>> RunRequest<TSession>(RequestInfo<TSession> requestInfo) where TSession : ISessionPersistence;

    void AddDiagnostic(IDiagnostics diagnostics);

    void RemoveDiagnostic(IDiagnostics diagnostics);
}
