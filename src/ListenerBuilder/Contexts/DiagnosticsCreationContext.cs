/*
 * Carries the networking configuration and a type-keyed logger callback into a diagnostics
 * factory, so the factory can read settings and ask for typed loggers without knowing where
 * loggers come from.
 */
using System;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  public struct DiagnosticsCreationContext
  {
    public readonly NetworkingConfiguration Configuration;
    private readonly Func<Type, ILogger> _loggerFactory;

    public DiagnosticsCreationContext(
      NetworkingConfiguration configuration,
      Func<Type, ILogger> loggerFactory)
    {
      Configuration = configuration;
      _loggerFactory = loggerFactory;
    }
    /// <summary>
    /// The callback result is cast with as, so a null or wrongly typed logger becomes an
    /// InvalidOperationException; a default-constructed struct has a null callback and fails here
    /// instead.
    /// </summary>
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
