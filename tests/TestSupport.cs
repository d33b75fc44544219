/*
 * Shared test doubles for the listener tests. TestServer is a loopback HttpListener that answers
 * each request with a handler's status and body and counts requests. Request builds POST requests
 * with a fixed operation. The recording transport, client factory, runner and reachability each
 * append their name to a caller-supplied list and then forward to an inner layer, so the list
 * order reveals how the layers nest. The logger, logger factory and diagnostics doubles store what
 * they are given for later assertions.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Client.RequestRunner.Models.Errors;
using Sellerix.Protocol.Http.Client.RequestRunner.Reachability;
using Sellerix.Protocol.Http.Client.RequestRunner.Runner;
using Sellerix.Protocol.Http.Client.RequestRunner.Transport;
using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;
using Xunit;

// SellerixLogDiagnostics keeps static stopwatches and IgnoreTLS sets a process-wide callback.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

/// <summary>
/// An empty session type used as the TSession type argument.
/// </summary>
public class TestSession : ISessionPersistence
{
}

public class TestOperation : IBaseHttpOperation
{
    public HttpMethod HttpMethod => HttpMethod.Post;
    public string CodeName => "test";
    public bool IsAsync => true;
    public bool IsConcurred => false;
}

public static class Request
{
    /// <summary>
    /// The URL stays relative; a null body leaves DataBytes null, otherwise the body is UTF-8
    /// encoded.
    /// </summary>
    public static RequestInfo<TestSession> To(string url, string body = null) => new()
    {
        Operation = new TestOperation(),
        RequestData = new RequestData { Url = url, DataBytes = body == null ? null : Encoding.UTF8.GetBytes(body) }
    };
}

/// <summary>
/// An HTTP server on 127.0.0.1 that answers each request with the status and body its handler gives.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<HttpListenerRequest, Task<(int Status, string Body)>> _handler;
    /// <summary>
    /// A public field so Interlocked can increment it by reference; it counts a request when
    /// handling starts, before the handler answers.
    /// </summary>
    public int Requests;

    /// <summary>
    /// Computed once per server; the trailing slash is required for an HttpListener prefix.
    /// </summary>
    public string Url { get; } = $"http://127.0.0.1:{FreePort()}/";

    public TestServer(Func<HttpListenerRequest, Task<(int Status, string Body)>> handler)
    {
        _handler = handler;
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // The accept loop runs in the background without being awaited.
        _ = Serve();
    }

    /// <summary>
    /// Answers every request with the same status and body.
    /// </summary>
    public TestServer(int status, string body = "") : this(_ => Task.FromResult((status, body)))
    {
    }

    private async Task Serve()
    {
        while (true)
        {
            var context = await _listener.GetContextAsync();
            // Each request is handled on its own task, so a slow handler such as the /slow delay
            // doesn't stop the next request from being accepted.
            _ = Task.Run(async () =>
            {
                Interlocked.Increment(ref Requests);
                var (status, body) = await _handler(context.Request);
                context.Response.StatusCode = status;
                // Asks the client to close the connection after this response.
                context.Response.KeepAlive = false;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            });
        }
    }

    /// <summary>
    /// A port on 127.0.0.1 that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        // Port 0 lets the OS choose a free port; stopping releases it, so the port is free when
        // returned but not reserved.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => _listener.Close();
}

public class RecordingLogger : ILogger
{
    public readonly List<(LogLevel Level, string Message)> Lines = new();

    public IDisposable BeginScope<TState>(TState state) => null;

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
    {
        // Locked because log calls may come from concurrent tasks.
        lock (Lines)
        {
            Lines.Add((logLevel, formatter(state, exception)));
        }
    }
}

/// <summary>
/// The generic form lets the same recorder satisfy ILogger&lt;T&gt;.
/// </summary>
public class RecordingLogger<T> : RecordingLogger, ILogger<T>
{
}

public class RecordingLoggerFactory : ILoggerFactory
{
    public readonly RecordingLogger Logger = new();
    public readonly List<string> Categories = new();

    /// <summary>
    /// Every category gets the same logger, and the category names are kept in call order.
    /// </summary>
    public ILogger CreateLogger(string categoryName)
    {
        Categories.Add(categoryName);
        return Logger;
    }

    public void AddProvider(ILoggerProvider provider)
    {
    }

    public void Dispose()
    {
    }
}

public class RecordingDiagnostics : IDiagnostics
{
    public readonly List<(string Call, long Id)> Calls = new();
    /// <summary>
    /// When set, each callback records its call and then throws InvalidOperationException named
    /// after that callback.
    /// </summary>
    public bool Throws;

    public void OnRequest<TSession>(RequestInfo<TSession> requestInfo, RequestData requestData, long id = 0) where TSession : ISessionPersistence => Record("OnRequest", id);

    public void OnResponse<TSession>(RequestInfo<TSession> requestInfo, ResponseData responseData, long id = 0) where TSession : ISessionPersistence => Record("OnResponse", id);

    public void OnError<TSession>(RequestInfo<TSession> requestInfo, ErrorBase<TSession> error, long id = 0) where TSession : ISessionPersistence => Record("OnError", id);

    private void Record(string call, long id)
    {
        Calls.Add((call, id));
        if (Throws)
        {
            throw new InvalidOperationException(call);
        }
    }
}

/// <summary>
/// The layers below write their name into a shared list when called, then pass the call on.
/// </summary>
public class RecordingTransport(string name, List<string> calls, IHttpTransportLayer inner) : IHttpTransportLayer
{
    public Task<ResponseData> Send(IBaseHttpOperation operation, RequestData request, CancellationToken cancellationToken = default)
    {
        calls.Add(name);
        return inner.Send(operation, request, cancellationToken);
    }
}

public class RecordingClientFactory(string name, List<string> calls, IHttpClientFactory inner) : IHttpClientFactory
{
    public HttpClient Get()
    {
        calls.Add(name);
        return inner.Get();
    }
}

public class RecordingRunner(string name, List<string> calls, IRequestRunnerLayer inner) : IRequestRunnerLayer
{
    /// <summary>
    /// Keeps each added diagnostic before forwarding it; removal only forwards and leaves this list
    /// unchanged.
    /// </summary>
    public readonly List<IDiagnostics> Diagnostics = new();

    public Task<RequestRunResult<TSession>> RunRequest<TSession>(RequestInfo<TSession> requestInfo) where TSession : ISessionPersistence
    {
        calls.Add(name);
        return inner.RunRequest(requestInfo);
    }

    public void AddDiagnostic(IDiagnostics diagnostics)
    {
        Diagnostics.Add(diagnostics);
        inner.AddDiagnostic(diagnostics);
    }

    public void RemoveDiagnostic(IDiagnostics diagnostics) => inner.RemoveDiagnostic(diagnostics);
}

public class RecordingReachability(string name, List<string> calls, IReachability inner) : IReachability
{
    public bool CheckWiFi()
    {
        calls.Add(name);
        return inner.CheckWiFi();
    }

    /// <summary>
    /// Only CheckWiFi appends to the list; CheckMobile forwards without recording.
    /// </summary>
    public bool CheckMobile() => inner.CheckMobile();
}

/// <summary>
/// Returns the given answers unchanged.
/// </summary>
public class FixedReachability(bool wiFi, bool mobile) : IReachability
{
    public bool CheckWiFi() => wiFi;

    public bool CheckMobile() => mobile;
}
