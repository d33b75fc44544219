/*
 * Carries the configuration and a logger function to code that creates a reachability check. The
 * function maps a type to an ILogger; CreateLogger<T> passes it typeof(T) and accepts the result
 * only when it is a typed ILogger<T>.
 */
using System;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  /// <summary>
  /// Passed to a custom reachability factory.
  /// </summary>
  public struct ReachibilityCreationContext
  {
    public readonly NetworkingConfiguration Configuration;
    /// <summary>
    /// May return any ILogger, so the typed check is left to CreateLogger.
    /// </summary>
    private readonly Func<Type, ILogger> _loggerFactory;

    public ReachibilityCreationContext(
      NetworkingConfiguration configuration,
      Func<Type, ILogger> loggerFactory)
    {
      Configuration = configuration;
      _loggerFactory = loggerFactory;
    }
    /// <summary>
    /// Throws InvalidOperationException unless the logger factory returns an ILogger&lt;T&gt;.
    /// </summary>
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
