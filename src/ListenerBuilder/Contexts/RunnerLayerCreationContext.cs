using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  /// <summary>
  /// Passed to a custom runner factory with the transport it should send through and the
  /// global cancellation token, if one was set.
  /// </summary>
  public struct RunnerLayerCreationContext
  {
    public readonly IHttpTransportLayer TransportLayer;
    public readonly NetworkingConfiguration Configuration;
    public readonly CancellationToken? GlobalCancelationToken;
    private readonly Func<Type, ILogger> _loggerFactory;

    public RunnerLayerCreationContext(
      IHttpTransportLayer transportLayer,
      NetworkingConfiguration configuration,
      CancellationToken? globalCancelationToken,
      Func<Type, ILogger> loggerFactory)
    {
      TransportLayer = transportLayer;
      Configuration = configuration;
      GlobalCancelationToken = globalCancelationToken;
      _loggerFactory = loggerFactory;
    }
    /// <summary>
    /// Throws InvalidOperationException unless the logger factory returns an ILogger&lt;T&gt;.
    /// </summary>
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
