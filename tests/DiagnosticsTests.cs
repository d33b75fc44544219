/*
 * xUnit tests of how diagnostics reach the runner and what they observe. Each test builds a
 * listener with NetworkListenerBuilder, often against a TestServer that answers 500 for /fail and
 * 200 "ok" for any other path. A runner decorator captures the runner so the tests can read the
 * diagnostics it was given. Recording loggers and diagnostics collect calls and lines, so the
 * tests can check order, ids, log levels and message formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Sellerix.Protocol.Http.Client.RequestRunner.Configuration;
using Sellerix.Protocol.Http.Client.RequestRunner.Diagnostics;
using Sellerix.Protocol.Http.Client.RequestRunner.ListenerBuilder;
using Sellerix.Protocol.Http.Client.RequestRunner.Models;
using Xunit;

namespace Sellerix.Protocol.Http.Client.RequestRunner.Tests;

public class DiagnosticsTests
{
    private static TestServer OkOrFail() =>
        new(request => Task.FromResult(request.Url.AbsolutePath == "/fail" ? (500, "") : (200, "ok")));

    /// <summary>
    /// Builds the listener only to capture the decorator, then returns the single diagnostics
    /// object the decorator holds. Assert.Single fails if there are none or several.
    /// </summary>
    private static IDiagnostics DiagnosticsGivenToTheRunner(NetworkListenerBuilder builder)
    {
        RecordingRunner runner = null;
        builder.AddRunnerDecorator(c => runner = new RecordingRunner("runner", new List<string>(), c.BaseRunnerLayer)).BuildListener();
        return Assert.Single(runner.Diagnostics);
    }

    [Fact]
    public async Task DiagnosticSeesEachRequestUnderItsOwnIdUntilRemoved()
    {
        using var server = OkOrFail();
        var diagnostic = new RecordingDiagnostics();
        RecordingRunner runner = null;
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url })
            .AddDiagnostic(_ => diagnostic)
            .AddRunnerDecorator(c => runner = new RecordingRunner("runner", new List<string>(), c.BaseRunnerLayer))
            .BuildListener();

        await listener.Send(Request.To("ok"));
        await listener.Send(Request.To("fail"));
        // After this call the third send must add no entries, which the four-call check below
        // confirms.
        runner.RemoveDiagnostic(diagnostic);
        await listener.Send(Request.To("ok"));

        Assert.Same(diagnostic, Assert.Single(runner.Diagnostics));
        // "ok" gives OnRequest then OnResponse; "fail" (status 500) gives OnRequest then OnError.
        Assert.Equal(new[] { "OnRequest", "OnResponse", "OnRequest", "OnError" }, diagnostic.Calls.Select(c => c.Call));
        Assert.Equal(diagnostic.Calls[0].Id, diagnostic.Calls[1].Id);
        Assert.Equal(diagnostic.Calls[2].Id, diagnostic.Calls[3].Id);
        // Ids pair the calls of one request and differ between requests.
        Assert.NotEqual(diagnostic.Calls[0].Id, diagnostic.Calls[2].Id);
    }

    [Fact]
    public void NoneGivesEmptyDiagnosticsAndSeveralGiveCombinedDiagnostics()
    {
        var configuration = new NetworkingConfiguration { ServerUrl = "http://127.0.0.1/" };
        var twoDiagnostics = new NetworkListenerBuilder(configuration)
            .WithLoggerFactory(_ => new RecordingLogger<CombinedDiagnostics>())
            .AddDiagnostic(_ => new RecordingDiagnostics())
            .AddDiagnostic(_ => new RecordingDiagnostics());

        // With no diagnostics added, the runner gets the shared EmptyDiagnostics; with two added,
        // it gets one CombinedDiagnostics wrapping them.
        Assert.Same(EmptyDiagnostics.Instance, DiagnosticsGivenToTheRunner(new NetworkListenerBuilder(configuration)));
        Assert.IsType<CombinedDiagnostics>(DiagnosticsGivenToTheRunner(twoDiagnostics));
    }

    [Fact]
    public async Task CombinedDiagnosticsLogOneThatThrowsAndCallTheNext()
    {
        using var server = OkOrFail();
        var logger = new RecordingLogger<CombinedDiagnostics>();
        var second = new RecordingDiagnostics();
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url })
            .WithLoggerFactory(_ => logger)
            .AddDiagnostic(_ => new RecordingDiagnostics { Throws = true })
            .AddDiagnostic(_ => second)
            .BuildListener();

        await listener.Send(Request.To("ok"));

        Assert.Equal(new[] { "OnRequest", "OnResponse" }, second.Calls.Select(c => c.Call));
        // Two Error lines appear because the throwing diagnostic fails in both OnRequest and
        // OnResponse, while the second diagnostic still gets both calls.
        Assert.Equal(2, logger.Lines.Count(l => l.Level == LogLevel.Error));
    }

    [Fact]
    public void LoggersComeFromTheLoggerFactory()
    {
        var configuration = new NetworkingConfiguration { ServerUrl = "http://127.0.0.1/" };
        var loggerFactory = new RecordingLoggerFactory();
        var twoDiagnostics = new NetworkListenerBuilder(configuration)
            .AddDiagnostic(c => new SellerixLogDiagnostics(c.CreateLogger<SellerixLogDiagnostics>()))
            .AddDiagnostic(_ => new RecordingDiagnostics());

        // With no logger factory set, CreateLogger cannot produce an ILogger<T>, so building fails
        // with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => twoDiagnostics.BuildListener());
        twoDiagnostics.WithLoggerFactory(loggerFactory).BuildListener();
        // The category order shows the CombinedDiagnostics logger is created before the
        // SellerixLogDiagnostics one.
        Assert.Equal(new[] { typeof(CombinedDiagnostics).FullName, typeof(SellerixLogDiagnostics).FullName }, loggerFactory.Categories);
    }

    [Fact]
    public async Task SellerixLogDiagnosticsLogRequestsResponsesTimingsAndErrors()
    {
        using var server = OkOrFail();
        var loggerFactory = new RecordingLoggerFactory();
        var listener = new NetworkListenerBuilder(new NetworkingConfiguration { ServerUrl = server.Url })
            .WithLoggerFactory(loggerFactory)
            .AddDiagnostic(c => new SellerixLogDiagnostics(c.CreateLogger<SellerixLogDiagnostics>()))
            .BuildListener();

        await listener.Send(Request.To("ok", "hello"));
        await listener.Send(Request.To("fail"));

        var lines = loggerFactory.Logger.Lines;
        // Six lines for two sends. The ok request logs request, response and timing at Debug; the
        // failing one logs its request at Debug, then an Error line, then its timing.
        Assert.Equal(new[] { LogLevel.Debug, LogLevel.Debug, LogLevel.Debug, LogLevel.Debug, LogLevel.Error, LogLevel.Debug }, lines.Select(l => l.Level));
        // "hello" is 5 bytes, so the request line ends in 5b, while the "ok" body gives 2b on the
        // response line.
        Assert.Matches(@"^<b>(\d+)</b>\t<b>[\d.]+</b>: TestOperation True False\tPOST test ok 5b$", lines[0].Message);
        Assert.Matches(@"^<b>\d+</b>\t<b>[\d.]+</b>: TestOperation True False\tPOST test OK 2b$", lines[1].Message);
        Assert.Matches(@"^<b>\d+</b>\tTestOperation  \d+\.\d\dms$", lines[2].Message);
        Assert.Matches(@"^\[Error\] <b>\d+</b>\t<b>[\d.]+</b>: TestOperation True False\tPOST test Http Error on sending request$", lines[4].Message);
        Assert.Matches(@"^<b>\d+</b>\tTestOperation  \d+\.\d\dms$", lines[5].Message);
        var id = Regex.Match(lines[0].Message, @"\d+").Value;
        // The first three lines all start with the id taken from the first line, which ties
        // request, response and timing together.
        Assert.All(lines.Take(3), l => Assert.StartsWith($"<b>{id}</b>", l.Message));
    }

    [Fact]
    public void SellerixLogDiagnosticsTimeEachOfManyConcurrentRequests()
    {
        var logger = new RecordingLogger<SellerixLogDiagnostics>();
        var diagnostics = new SellerixLogDiagnostics(logger);
        var request = Request.To("ok");

        // Runs ids 1 to 20000 in parallel. Each OnResponse must find its own request's start and
        // log a timing line ending in ms.
        Parallel.For(1, 20001, id =>
        {
            diagnostics.OnRequest(request, request.RequestData, id);
            diagnostics.OnResponse(request, new ResponseData(), id);
        });

        Assert.Equal(20000, logger.Lines.Count(l => l.Message.EndsWith("ms")));
    }
}
