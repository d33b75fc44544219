using System;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts
{
  /// <summary>
  /// Passed to a custom transport factory with the client factory that the transport should
  /// use.
  /// </summary>
  public struct TransportLayerCreationContext
  {
    public readonly IHttpClientFactory HttpClientFactory;
    public readonly NetworkingConfiguration Configuration;
    private readonly Func<Type, ILogger> _loggerFactory;

    public TransportLayerCreationContext(
      IHttpClientFactory httpClientFactory,
      NetworkingConfiguration configuration,
      Func<Type, ILogger> loggerFactory)
    {
      HttpClientFactory = httpClientFactory;
      Configuration = configuration;
      _loggerFactory = loggerFactory;
    }
    /// <summary>
    /// Throws InvalidOperationException unless the logger factory returns an ILogger&lt;T&gt;.
    /// </summary>
    public ILogger<T> CreateLogger<T>() => _loggerFactory(typeof(T)) as ILogger<T> ?? throw new InvalidOperationException($"LoggerFactory returned not {nameof(Microsoft.Extensions.Logging.ILogger)}<{typeof(T).FullName}> for requested type {typeof(T).FullName}");

  }
}
