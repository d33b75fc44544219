/*
 * Given to a client-factory decorator: BaseHttpClientFactory is the factory being wrapped, which
 * is either the base one or the output of earlier decorators when the builder chains several. The
 * decorator returns its wrapper. Configuration and CreateLogger<T> work as in the other creation
 * contexts, and CreateLogger<T> throws when the callback returns anything but an ILogger<T>.
 */
using System;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  public struct HttpClientFactoryDecorationContext
  {
    public readonly IHttpClientFactory BaseHttpClientFactory;
    public readonly NetworkingConfiguration Configuration;
    private readonly Func<Type, ILogger> _loggerFactory;

    public HttpClientFactoryDecorationContext(
      IHttpClientFactory httpClientFactory, 
      NetworkingConfiguration configuration,
      Func<Type, ILogger> loggerFactory)
    {
      BaseHttpClientFactory = httpClientFactory;
      Configuration = configuration;
      _loggerFactory = loggerFactory;
    }
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
