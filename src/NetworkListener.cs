/*
 * Public face returned by the builder: Send forwards to the NetworkingModule unchanged, and
 * Configuration exposes the settings the listener was built with.
 */
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Interfaces;

using System.Threading.Tasks;

namespace Sellerix.Protocol.Http.Client.RequestRunner;

/// <summary>
/// What NetworkListenerBuilder builds: sends requests through its networking module.
/// </summary>
public class NetworkListener
{
    private readonly NetworkingModule _module;

    public NetworkingConfiguration Configuration { get; }

    public NetworkListener(NetworkingModule module, NetworkingConfiguration configuration)
    {
        _module = module;
        Configuration = configuration;
    }

    /// <summary>
    /// Adds nothing of its own, because reachability checks, retries and authentication all happen
    /// in the module.
    /// </summary>
    public Task<RequestRunResult<TSession>> Send<TSession>(RequestInfo<TSession> requestInfo) where TSession : ISessionPersistence => _module.Send(requestInfo);
}
