/*
 * Passed to a user-supplied client-factory function when no default factory is wanted; it gives
 * the function the configuration and CreateLogger<T>, which calls the stored callback with
 * typeof(T) and throws InvalidOperationException unless the result is an ILogger<T>.
 */
using System;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  public struct HttpClientFactoryCreationContext
  {
    public readonly NetworkingConfiguration Configuration;
    private readonly Func<Type, ILogger> _loggerFactory;

    public HttpClientFactoryCreationContext(
      NetworkingConfiguration configuration,
      Func<Type, ILogger> loggerFactory)
    {
      Configuration = configuration;
      _loggerFactory = loggerFactory;
    }
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
