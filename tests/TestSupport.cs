using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Sellerix.Protocol.Http.Interfaces;
using Sellerix.Protocol.Http.Operations;
using Xunit;

// SellerixLogDiagnostics keeps static stopwatches and IgnoreTLS sets a process-wide callback.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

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
    public int Requests;

    public string Url { get; } = $"http://127.0.0.1:{FreePort()}/";

    public TestServer(Func<HttpListenerRequest, Task<(int Status, string Body)>> handler)
    {
        _handler = handler;
        _listener.Prefixes.Add(Url);
        _listener.Start();
        _ = Serve();
    }

    public TestServer(int status, string body = "") : this(_ => Task.FromResult((status, body)))
    {
    }

    private async Task Serve()
    {
        while (true)
        {
            var context = await _listener.GetContextAsync();
            _ = Task.Run(async () =>
            {
                Interlocked.Increment(ref Requests);
                var (status, body) = await _handler(context.Request);
                context.Response.StatusCode = status;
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
        lock (Lines)
        {
            Lines.Add((logLevel, formatter(state, exception)));
        }
    }
}

public class RecordingLogger<T> : RecordingLogger, ILogger<T>
{
}
