/*
 * Assembles the networking stack from optional user factories: a client factory feeds the
 * transport layer, which feeds the request runner, while reachability and diagnostics are built on
 * their own and all go into a NetworkingModule wrapped by a NetworkListener. WithTransport,
 * WithHttpClientFactory, WithRunner and WithReachibility each replace a base factory, each
 * decorator method nests a new decorator around those already added, and AddDiagnostic appends to
 * a list. Where no base factory is set, BuildListener falls back to built-in defaults. Loggers are
 * reached through GetLoggerFactory, which substitutes a throwing callback when none was set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Sellerix.Protocol.Http.Client.RequestRunner.Attributes;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder.Contexts;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;

namespace Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder
{
  /// <summary>
  /// A builder for Networking module
  /// Handles allocation, decorating and initialization of all modules
  /// </summary>
  public class NetworkListenerBuilder
  {
    /// <summary>
    /// Shared by every layer built; the same instance is put into each creation context and handed
    /// to the NetworkListener.
    /// </summary>
    protected readonly NetworkingConfiguration _configs;

    /// <summary>
    /// Each layer has a base factory slot, replaced by the With method, and a decorator slot, which
    /// holds one composed function however many decorators were added.
    /// </summary>
    protected Func<TransportLayerCreationContext, IHttpTransportLayer> _transportFactory;
    protected Func<TransportLayerDecoratorCreationContext, IHttpTransportLayer> _transportDecoratorFactory;

    protected Func<HttpClientFactoryCreationContext, IHttpClientFactory> _httpClientFactory;
    protected Func<HttpClientFactoryDecorationContext, IHttpClientFactory> _httpClientDecorationFactory;

    protected Func<RunnerLayerCreationContext, IRequestRunnerLayer> _runnerFactory;
    protected Func<RunnerLayerDecoratorCreationContext, IRequestRunnerLayer> _runnerDecoratorFactory;

    protected Func<ReachibilityCreationContext, IReachability> _reachibilityFactory;
    protected Func<ReachibilityDecoratorCreationContext, IReachability> _reachibilityDecoratorFactory;

    protected AuthenticationHandler _authenticationHandler;

    /// <summary>
    /// Kept as a list rather than a chain, because diagnostics are combined side by side instead of
    /// wrapped; order of AddDiagnostic calls is the order passed to CombinedDiagnostics.
    /// </summary>
    protected List<Func<DiagnosticsCreationContext, IDiagnostics>> _diagnosticsFactories = new ();

    /// <summary>
    /// Stays null unless WithGlobalCancelationToken is called; the null is passed on as is to the
    /// runner factories and the default runner.
    /// </summary>
    protected CancellationToken? _globalCancelationToken;
    protected Func<Type, ILogger> _loggerFactory;

    public NetworkListenerBuilder(NetworkingConfiguration configs)
    {
      _configs = configs;
    }

    public NetworkListenerBuilder WithTransport(Func<TransportLayerCreationContext, IHttpTransportLayer> factory)
    {
      _transportFactory = factory;
      return this;
    }

    /// <summary>
    /// With decorators A then B added, the stored function builds B(A(base)): the previous function
    /// gets the original base transport and its result becomes BaseTransportLayer for the new one,
    /// so the last added is outermost. Both rebuilt contexts use the logger factory read at this
    /// call, so WithLoggerFactory must come before a second decorator or loggers asked for inside
    /// the chain throw.
    /// </summary>
    public NetworkListenerBuilder AddTransportDecorator(Func<TransportLayerDecoratorCreationContext, IHttpTransportLayer> factory)
    {
      if (_transportDecoratorFactory == null)
      {
        _transportDecoratorFactory = factory;
      }
      else
      {
        var loggerFactory = GetLoggerFactory();
        var previousFactory = _transportDecoratorFactory;

        _transportDecoratorFactory = context =>
          factory(new TransportLayerDecoratorCreationContext(
            previousFactory(
              new TransportLayerDecoratorCreationContext(context.BaseTransportLayer,
                context.HttpClientFactory,
                context.Configuration, loggerFactory)),
            context.HttpClientFactory,
            context.Configuration, loggerFactory));
      }

      return this;
    }

    public NetworkListenerBuilder WithHttpClientFactory(Func<HttpClientFactoryCreationContext, IHttpClientFactory> factory)
    {
      _httpClientFactory = factory;

      return this;
    }

    /// <summary>
    /// Chains client-factory decorators the same way as transport decorators: the earlier ones wrap
    /// the base factory first and the newest wraps their result, with the logger factory captured
    /// now.
    /// </summary>
    public NetworkListenerBuilder AddTransportDecorator(Func<HttpClientFactoryDecorationContext, IHttpClientFactory> factory)
    {
      if (_httpClientDecorationFactory == null)
      {
        _httpClientDecorationFactory = factory;
      }
      else
      {
        var loggerFactory = GetLoggerFactory();
        var previousFactory = _httpClientDecorationFactory;

        _httpClientDecorationFactory = context =>
          factory(new HttpClientFactoryDecorationContext(
            previousFactory(
              new HttpClientFactoryDecorationContext(context.BaseHttpClientFactory, context.Configuration,
                loggerFactory)),
            context.Configuration, loggerFactory));
      }

      return this;
    }

    public NetworkListenerBuilder WithRunner(Func<RunnerLayerCreationContext, IRequestRunnerLayer> factory){
      _runnerFactory = factory;
      return this;
    }

    /// <summary>
    /// Only the runner being wrapped changes between nested contexts; the transport layer and
    /// global cancellation token from the outer context are passed unchanged to every decorator in
    /// the chain.
    /// </summary>
    public NetworkListenerBuilder AddRunnerDecorator(Func<RunnerLayerDecoratorCreationContext, IRequestRunnerLayer> factory){
      if (_runnerDecoratorFactory == null)
      {
        _runnerDecoratorFactory = factory;
      }
      else
      {
        var loggerFactory = GetLoggerFactory();
        var previousFactory = _runnerDecoratorFactory;

        _runnerDecoratorFactory = context =>
          factory(
            new RunnerLayerDecoratorCreationContext(context.TransportLayer,
              previousFactory(
                new RunnerLayerDecoratorCreationContext(context.TransportLayer, context.BaseRunnerLayer,
                  context.Configuration, context.GlobalCancelationToken, loggerFactory)), context.Configuration,
              context.GlobalCancelationToken, loggerFactory));
      }

      return this;
    }

    public NetworkListenerBuilder WithReachibility(Func<ReachibilityCreationContext, IReachability> factory){
      _reachibilityFactory = factory;
      return this;
    }

    /// <summary>
    /// Same nesting as the other decorator methods: the newest decorator receives the previous
    /// chain's result as BaseReachability.
    /// </summary>
    public NetworkListenerBuilder AddReachibilityDecorator(Func<ReachibilityDecoratorCreationContext, IReachability> factory){
      if (_reachibilityDecoratorFactory == null)
      {
        _reachibilityDecoratorFactory = factory;
      }
      else
      {
        var loggerFactory = GetLoggerFactory();
        var previousFactory = _reachibilityDecoratorFactory;

        _reachibilityDecoratorFactory = context =>
          factory(new ReachibilityDecoratorCreationContext(
            previousFactory(new ReachibilityDecoratorCreationContext(context.BaseReachability, context.Configuration,
              loggerFactory)),
            context.Configuration, loggerFactory));
      }

      return this;
    }

    public NetworkListenerBuilder AddDiagnostic(Func<DiagnosticsCreationContext, IDiagnostics> factory){
      _diagnosticsFactories.Add(factory);
      return this;
    }

    /// <summary>
    /// Goes through SetField, so a null handler throws ArgumentNullException instead of clearing
    /// one set earlier.
    /// </summary>
    public NetworkListenerBuilder WithAuthenticationCallback(AuthenticationHandler authenticationHandler){
      return SetField(ref _authenticationHandler, authenticationHandler, nameof(authenticationHandler));
    }

    /// <summary>
    /// Adapts a callback that reports success by calling the passed SuccessHandler into a
    /// Task-returning handler. Each authentication run gets a fresh TaskCompletionSource; the task
    /// completes the first time the success handler is called, later calls are ignored by
    /// TrySetResult, and if it is never called the task never completes.
    /// </summary>
    public NetworkListenerBuilder WithAuthenticationCallback(Action<Protocol.Client.Interfaces.SuccessHandler> authenticationHandler){
      if (authenticationHandler == null) throw new ArgumentNullException(nameof(authenticationHandler));
      return WithAuthenticationCallback(() =>
      {
        var tcs = new TaskCompletionSource<object>();
        authenticationHandler.Invoke(() => tcs.TrySetResult(null));
        return tcs.Task;
      });
    }

    public NetworkListenerBuilder WithLoggerFactory(Func<Type, ILogger> factory){
      _loggerFactory = factory;
      return this;
    }

    /// <summary>
    /// The generic CreateLogger method found on LoggerFactoryExtensions is made concrete per
    /// requested type on every call. So asking for type Foo yields an ILogger&lt;Foo&gt;, which
    /// passes the as ILogger&lt;T&gt; check in the creation contexts.
    /// </summary>
    public NetworkListenerBuilder WithLoggerFactory(ILoggerFactory factory){
      // the reflection is so linker can capture dependencies on all instances, which can be used used by user
      var createLoggerArguments = new[] { factory };
      var createLoggerMethod =
        typeof(LoggerFactoryExtensions)
          .GetMethods()
          .First(m => m.Name == nameof(LoggerFactoryExtensions.CreateLogger) && m.IsGenericMethod);
      _loggerFactory = t => (ILogger)createLoggerMethod.MakeGenericMethod(t).Invoke(null, createLoggerArguments);
      return this;
    }

    /// <summary>
    /// The token converts to a non-null CancellationToken?, so SetField's null check cannot throw
    /// here; after this call the runner receives a token instead of null.
    /// </summary>
    public NetworkListenerBuilder WithGlobalCancelationToken(CancellationToken cancelationToken){
      return SetField<CancellationToken?>(ref _globalCancelationToken, cancelationToken, nameof(cancelationToken));
    }

    /// <summary>
    /// The throw expression runs before the assignment, so on null the field keeps its previous
    /// value.
    /// </summary>
    private NetworkListenerBuilder SetField<T>([NotNull] ref T field, T value, string parameterName){
      field = value ?? throw new ArgumentNullException(parameterName);
      return this;
    }

    /// <summary>
    /// Each call runs every stored factory again, so two calls produce two independent stacks.
    /// Authentication handler and DefaultRetryCount are passed straight to the module, and the
    /// handler may still be null.
    /// </summary>
    public NetworkListener BuildListener(){
      return new NetworkListener(
        new NetworkingModule(
          // the order of this calls is important, and should be opposite to layers requests processed in
          // e.g.
          // RunnerLayer->TransportLayer->HttpCLient
          CreateRunnerLayer(
            _configs,
            CreateTransportLayer(
              CreateHttpClientFactory(_configs), _configs)),
          CreateReachibility(_configs),
          CreateDiagnostics(_configs),
          _authenticationHandler,
          _configs.DefaultRetryCount), 
        _configs);
    }

    /// <summary>
    /// Without a base factory, HttpClientTransportLayer is built from ServerUrl, MaxConnections and
    /// IgnoreTLS. The decorator chain receives the finished base transport along with the same
    /// client factory.
    /// </summary>
    private IHttpTransportLayer CreateTransportLayer(IHttpClientFactory httpClientFactory, NetworkingConfiguration configuration)
    {
      var loggerFactory = GetLoggerFactory();

      IHttpTransportLayer CreateBaseTransport(IHttpClientFactory httpClientFactory, NetworkingConfiguration configuration)
      {
        if (_transportFactory == null)
        {
          return new HttpClientTransportLayer(httpClientFactory, configuration.ServerUrl, configuration.MaxConnections, configuration.IgnoreTLS);
        }

        return _transportFactory(new TransportLayerCreationContext(httpClientFactory, configuration, loggerFactory));
      }

      IHttpTransportLayer CreateDecoratedTransport(NetworkingConfiguration configuration, IHttpClientFactory httpClientFactory, IHttpTransportLayer baseTransport)
      {
        if (_transportDecoratorFactory == null)
        {
          return baseTransport;
        }

        return _transportDecoratorFactory(new TransportLayerDecoratorCreationContext(baseTransport, httpClientFactory, configuration, loggerFactory));
      }
      var baseTransport = CreateBaseTransport(httpClientFactory, configuration);

      return CreateDecoratedTransport(configuration, httpClientFactory, baseTransport);
    }

    /// <summary>
    /// The default DefaultHttpClientFactory ignores the configuration; only a user factory or
    /// decorator sees it.
    /// </summary>
    private IHttpClientFactory CreateHttpClientFactory(NetworkingConfiguration configuration)
    {
      var loggerFactory = GetLoggerFactory();

      IHttpClientFactory CreateFactory(NetworkingConfiguration configuration)
      {
        if (_httpClientFactory == null)
        {
          return new DefaultHttpClientFactory();
        }

        return _httpClientFactory(new HttpClientFactoryCreationContext(configuration, loggerFactory));
      }

      IHttpClientFactory CreateDecoratedFactory(NetworkingConfiguration configuration, IHttpClientFactory baseFactory) => _httpClientDecorationFactory == null? baseFactory : _httpClientDecorationFactory(new HttpClientFactoryDecorationContext(baseFactory, configuration, loggerFactory));

      var baseFactory = CreateFactory(configuration);

      return CreateDecoratedFactory(configuration, baseFactory);
    }

    /// <summary>
    /// The default TaskRequestRunner takes DefaultTimeout and the global token, which is null when
    /// none was set; decorators get the same transport the base runner wraps.
    /// </summary>
    private IRequestRunnerLayer CreateRunnerLayer(NetworkingConfiguration configuration, IHttpTransportLayer transportLayer)
    {
      var loggerFactory = GetLoggerFactory();

      IRequestRunnerLayer CreateBaseRunner(NetworkingConfiguration configuration, IHttpTransportLayer transport)
      {
        if (_runnerFactory == null)
        {
          return new TaskRequestRunner(transport, configuration.DefaultTimeout, _globalCancelationToken);
        }

        return _runnerFactory(new RunnerLayerCreationContext(transport, configuration, _globalCancelationToken, loggerFactory));
      }

      IRequestRunnerLayer CreateDecoratedRunner(NetworkingConfiguration configuration, IRequestRunnerLayer baseRunner, IHttpTransportLayer transport)
      {
        if (_runnerDecoratorFactory == null)
        {
          return baseRunner;
        }

        return _runnerDecoratorFactory(new RunnerLayerDecoratorCreationContext(transport, baseRunner, configuration, _globalCancelationToken, loggerFactory));
      }
      var baseRunner = CreateBaseRunner(configuration, transportLayer);

      return CreateDecoratedRunner(configuration, baseRunner, transportLayer);
    }

    /// <summary>
    /// A null result from a user factory is treated like no factory: the ?? falls back to
    /// AlwaysReachableReachability.
    /// </summary>
    private IReachability CreateReachibility(NetworkingConfiguration configuration)
    {
      var contextLoggerFactory = GetLoggerFactory();

      IReachability CreateBaseReachibility(NetworkingConfiguration configuration) => _reachibilityFactory?.Invoke(new ReachibilityCreationContext(configuration, contextLoggerFactory)) ?? new AlwaysReachableReachability();

      IReachability CreateDecoratedReachibility(NetworkingConfiguration configuration, IReachability baseReachability) => _reachibilityDecoratorFactory == null ? baseReachability : _reachibilityDecoratorFactory(new ReachibilityDecoratorCreationContext(baseReachability, configuration, contextLoggerFactory));

      var baseReachability = CreateBaseReachibility(configuration);

      return CreateDecoratedReachibility(configuration, baseReachability);
    }

    /// <summary>
    /// The logger factory is not read when no diagnostics were added. With one factory its result
    /// is returned unwrapped; with two or more, CombinedDiagnostics also requests its own logger,
    /// so WithLoggerFactory is needed then or the build throws InvalidOperationException.
    /// </summary>
    private IDiagnostics CreateDiagnostics(NetworkingConfiguration configuration){
      if (_diagnosticsFactories.Count == 0)
      {
        return EmptyDiagnostics.Instance;
      }

      var creationContext = new DiagnosticsCreationContext(configuration, GetLoggerFactory());

      if (_diagnosticsFactories.Count == 1)
      {
        return _diagnosticsFactories[0](creationContext);
      }

      return new CombinedDiagnostics(creationContext.CreateLogger<CombinedDiagnostics>(), _diagnosticsFactories.Select(f => f(creationContext)).ToArray());
    }

    /// <summary>
    /// The fallback throws only when a logger is actually requested, so a stack whose factories
    /// never ask for one builds without WithLoggerFactory.
    /// </summary>
    private Func<Type, ILogger> GetLoggerFactory() => _loggerFactory ?? (_ => throw new InvalidOperationException("Logger factory was not set, but logger was requested. Use WithLoggerFactory to set logger factory."));

    /// <summary>
    /// The direct call to CreateLogger&lt;object&gt; gives a static reference to the generic method
    /// WithLoggerFactory looks up by reflection, and the method options keep the call from being
    /// inlined or optimised away.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
    [Preserve]
    internal static void PreserveCreateLogger(ILoggerFactory factory)
    {
      LoggerFactoryExtensions.CreateLogger<object>(factory);
    }
  }
}
