/*
 * Value handed to a function that wraps a runner layer. It holds the transport, the runner to
 * wrap, the configuration, the optional global cancellation token and a function that maps a type
 * to an ILogger.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  /// <summary>
  /// Passed to runner decorators; BaseRunnerLayer is the base runner or an earlier decorator's
  /// result.
  /// </summary>
  public struct RunnerLayerDecoratorCreationContext
  {
    public readonly IHttpTransportLayer TransportLayer;
    /// <summary>
    /// This is the base runner or an earlier decorator. Sending through it keeps the inner layers
    /// in the chain, while a decorator that ignores it cuts them off.
    /// </summary>
    public readonly IRequestRunnerLayer BaseRunnerLayer;
    public readonly NetworkingConfiguration Configuration;
    /// <summary>
    /// Null when no global token was set; TaskRequestRunner turns null into CancellationToken.None.
    /// </summary>
    public readonly CancellationToken? GlobalCancelationToken;
    private readonly Func<Type, ILogger> _loggerFactory;

    public RunnerLayerDecoratorCreationContext(
      IHttpTransportLayer transportLayer,
      IRequestRunnerLayer baseRunnerLayer,
      NetworkingConfiguration configuration,
      CancellationToken? globalCancelationToken,
      Func<Type, ILogger> loggerFactory)
    {
      TransportLayer = transportLayer;
      BaseRunnerLayer = baseRunnerLayer;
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
